/*
 * Builds an in-memory dictionary of tree-node icons keyed by name, then copies it into a WinForms
 * ImageList so that nodes can refer to icons by key. Cache runs once. For each CatalogElementType
 * name it asks the WebConnect for an image and also stores a checkbox-overlay variant under name +
 * "_CHECK". It then adds fixed resource images for ReportDisplayType values and their "_DEL"
 * variants. InitImageList must be called after Cache, otherwise the list receives nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Talsarix.WebClient;

namespace WordAddInBase.Tree
{
    /// <summary>
    /// 加载目录元素需要的图片到内存
    /// </summary>
    public class CatalogElementImageCache
    {
        /// <summary>
        /// Set only after every image has been added, so if Cache throws partway it stays false.
        /// </summary>
        public bool Cached { get; protected set; }
        private Dictionary<string, Image> imgDict = new Dictionary<string, Image>();

        public CatalogElementImageCache()
        {
            
        }

        public void Cache(WebConnect conn)
        {
            if (Cached)
                return;

            //images根据目录元素类型添加
            foreach (var type in Enum.GetNames(typeof (CatalogElementType)))
            {
                // Types for which the server returns null get neither a plain entry nor a "_CHECK"
                // entry.
                var image = conn.GetCatalogTeeNodeImage(type, true);
                if (image != null)
                {
                    imgDict.Add(type, image);

                    //目录元素的复选框状态
                    Image checkedImage = new Bitmap(16, 16);
                    // The source image's top-left 16×16 pixel region is drawn first and the check
                    // resource on top of it, so a larger icon is cropped rather than scaled.
                    Graphics g = Graphics.FromImage(checkedImage);
                    var rect = new Rectangle(0, 0, 16, 16);
                    g.DrawImage(image, rect, rect, GraphicsUnit.Pixel);
                    g.DrawImage(Resources.check, rect, rect, GraphicsUnit.Pixel);
                    g.Dispose();
                    this.Add(type + "_CHECK", checkedImage);
                }
            }
            //images自定添加
            //计算字段
            this.Add(ReportDisplayType.CALCULATE_RULE.ToString(), Resources.CALC_FIELDS);
            //表格
            this.Add(ReportDisplayType.GRID.ToString(), Resources.REPORT_GRID);
            //Excel图表
            this.Add(ReportDisplayType.EXCEL_CHART.ToString(), Resources.Chart);
            //混合图表
            this.Add(ReportDisplayType.IMAGE.ToString(), Resources.BI3OLAP_REPORT);
            //参数
            this.Add(ReportDisplayType.PARAM.ToString(), Resources.Parameter);
            //选数类型
            this.Add(ReportDisplayType.PICKDATA.ToString(), Resources.PICKDATA);
            //Excel文档
            this.Add(ReportDisplayType.EXCEL_FILE.ToString(), Resources.REPORT_GRID);

            //临时删除 转删除计算字段
            this.Add(ReportDisplayType.CALCULATE_RULE.ToString() + "_DEL", Resources.CALC_FIELDS_DEL);
            //表格 转删除表格
            this.Add(ReportDisplayType.GRID.ToString() + "_DEL", Resources.REPORT_GRID_DEL);
            //Excel图表 转删除Excel图表
            this.Add(ReportDisplayType.EXCEL_CHART.ToString() + "_DEL", Resources.Chart_DEL);
            //混合图表 转删除混合图表
            this.Add(ReportDisplayType.IMAGE.ToString() + "_DEL", Resources.BI3OLAP_REPORT_DEL);
            //Excel文档 转删除Excel文档
            this.Add(ReportDisplayType.EXCEL_FILE.ToString() + "_DEL", Resources.REPORT_GRID_DEL);

            Cached = true;
        }

        /// <summary>
        /// 不存在才添加
        /// </summary>
        /// <param name="name"></param>
        /// <param name="img"></param>
        private void Add(string name, Image img)
        {
            // Because existing keys are kept, the first image registered under a name wins and
            // later calls with that name are ignored.
            if (!imgDict.ContainsKey(name))
                imgDict.Add(name, img);
        }

        public void InitImageList(ImageList imageList)
        {
            foreach (var p in this.imgDict)
            {
                if (!imageList.Images.ContainsKey(p.Key))
                {
                    imageList.Images.Add(p.Value);
                    // Images.Add(Image) appends, so the new image sits at Count - 1, and naming
                    // that index gives it the dictionary key. Keys already in the list are
                    // skipped, so a second call adds no duplicates.
                    imageList.Images.SetKeyName(imageList.Images.Count - 1, p.Key);
                }
            }
        }
    }
}
