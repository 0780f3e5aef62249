// Stand-in for the report server's report services (the real server cannot be had here): opening the
// reports of reports.json (simple reports, combined queries, dashboards, spreadsheet reports), their
// parameter panels, data and charts, and the exports (Excel with NPOI, Word with OpenXML, chart pictures
// drawn with System.Drawing). Every answer is computed from the report's rows and the parameter values
// the session set: a row is in the answer as DataStore describes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using DocumentFormat.OpenXml.Packaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace ReportServer
{
    public static class ReportServices
    {
        /// <summary>A report opened by a session, found by its client id and by its panel id.</summary>
        private class OpenReport
        {
            public string SessionId;
            public string ClientId;
            public string PanelId;
            public JObject Element;
            public JObject Report;
            /// <summary>Parameter id to [value, display]; a combined query shares it with its simple report.</summary>
            public Dictionary<string, string[]> Values;
            public int RowsPerPage;
            public OpenReport Simple;
        }

        private static readonly Dictionary<string, OpenReport> open = new Dictionary<string, OpenReport>();

        private static readonly string[] ExportPaths = { "/vision/ExportServlet", "/vision/DpExportServlet", "/vision/ssreportServlet" };

        public static bool Handles(string path)
        {
            return ExportPaths.Contains(path);
        }

        private static OpenReport Open(DataStore data, Session session, string resId, Dictionary<string, string[]> values = null)
        {
            JObject element = data.Get(resId, session.User);
            JObject report = element == null ? null : data.Reports[resId] as JObject;
            if (report == null)
            {
                throw new ArgumentException("No report " + resId);
            }
            var o = new OpenReport
            {
                SessionId = session.Id,
                ClientId = DataStore.NewId(),
                PanelId = DataStore.NewId(),
                Element = element,
                Report = report,
                Values = values ?? new Dictionary<string, string[]>(),
            };
            lock (open)
            {
                open[o.ClientId] = o;
                open[o.PanelId] = o;
            }
            return o;
        }

        private static OpenReport Find(Session session, string id)
        {
            lock (open)
            {
                OpenReport o;
                if (id == null || !open.TryGetValue(id, out o) || o.SessionId != session.Id)
                {
                    throw new ArgumentException("No open report " + id);
                }
                return o;
            }
        }

        private static void Close(OpenReport o)
        {
            lock (open)
            {
                open.Remove(o.ClientId);
                if (open.TryGetValue(o.PanelId, out OpenReport p) && p == o)
                {
                    open.Remove(o.PanelId);
                }
            }
            if (o.Simple != null)
            {
                Close(o.Simple);
            }
        }

        private static JArray Fields(OpenReport o)
        {
            return (JArray)o.Report["fields"];
        }

        private static IEnumerable<JObject> Params(OpenReport o)
        {
            return ((JArray)o.Report["params"] ?? new JArray()).Cast<JObject>();
        }

        private static JObject Param(OpenReport o, string id)
        {
            JObject p = Params(o).FirstOrDefault(x => (string)x["id"] == id);
            if (p == null)
            {
                throw new ArgumentException("No parameter " + id + " in " + o.Element["alias"]);
            }
            return p;
        }

        /// <summary>[value, display] of a parameter: the one set in the session, else its default.</summary>
        private static string[] Value(OpenReport o, JObject p)
        {
            string[] v;
            return o.Values.TryGetValue((string)p["id"], out v) ? v : new[] { (string)p["defaultValue"] ?? "", (string)p["defaultDisplay"] ?? "" };
        }

        private static int FieldIndex(OpenReport o, string id)
        {
            JArray fields = Fields(o);
            for (int i = 0; i < fields.Count; i++)
            {
                if ((string)fields[i]["id"] == id)
                {
                    return i;
                }
            }
            return -1;
        }

        private static List<JArray> Rows(OpenReport o)
        {
            IEnumerable<JArray> rows = ((JArray)o.Report["rows"]).Cast<JArray>();
            foreach (JObject p in Params(o))
            {
                int field = FieldIndex(o, (string)p["field"]);
                string value = Value(o, p)[0];
                if (field < 0 || string.IsNullOrEmpty(value) || value == "All")
                {
                    continue;
                }
                string[] allowed = (bool?)p["multSelect"] == true ? value.Split(',').Select(s => s.Trim()).ToArray() : new[] { value };
                rows = rows.Where(r => allowed.Contains(Text(r[field])));
            }
            return rows.ToList();
        }

        private static string Text(JToken value)
        {
            return value.Type == JTokenType.Float ? ((double)value).ToString(CultureInfo.InvariantCulture) : value.ToString();
        }

        private static JObject CellData(JToken value, string type)
        {
            var c = new JObject { ["type"] = type, ["value"] = value, ["displayValue"] = Text(value), ["null"] = false };
            if (type == "DOUBLE")
            {
                c["doubleValue"] = (double)value;
            }
            else if (type == "INTEGER")
            {
                c["intValue"] = (int)value;
            }
            else
            {
                c["stringValue"] = Text(value);
            }
            return c;
        }

        private static JArray Charts(OpenReport o)
        {
            var charts = new JArray();
            if (o.Report["chart"] != null)
            {
                charts.Add(new JObject { ["id"] = o.Element["id"] + ".chart", ["name"] = o.Element["alias"] });
            }
            return charts;
        }

        private static JObject View(OpenReport o, string panelId)
        {
            return new JObject
            {
                ["clientId"] = o.ClientId,
                ["parameterPanelId"] = panelId,
                ["charts"] = Charts(o),
                ["reportBean"] = new JObject
                {
                    ["id"] = o.Element["id"],
                    ["fields"] = new JArray(Fields(o).Select(f => new JObject { ["id"] = f["id"], ["alias"] = f["alias"] })),
                },
                ["multiHeaders"] = null,
            };
        }

        private static JObject ParameterJson(OpenReport o, JObject p)
        {
            string[] v = Value(o, p);
            var json = new JObject
            {
                ["id"] = p["id"],
                ["name"] = p["name"],
                ["alias"] = p["alias"],
                ["desc"] = "",
                ["display"] = true,
                ["multSelect"] = p["multSelect"],
                ["componentType"] = p["componentType"],
                ["componentDefine"] = p["componentDefine"],
                ["defaultValue"] = p["defaultValue"],
                ["value"] = v[0],
                ["displayValue"] = v[1],
            };
            if (((JArray)p["standBy"]).Count > 0)
            {
                json["standByType"] = "Func";
            }
            return json;
        }

        /// <summary>The report calls of the RMI servlet; the session is logged in.</summary>
        public static JToken Call(DataStore data, Session session, string className, string methodName, JArray args)
        {
            string call = className + "." + methodName;
            switch (call)
            {
                case "ClientReportService.openQuery":
                    {
                        OpenReport o = Open(data, session, (string)args[0]);
                        return View(o, o.PanelId);
                    }
                case "ClientReportService.getQuery":
                    {
                        OpenReport o = Find(session, (string)args[0]);
                        return View(o, o.PanelId);
                    }
                case "ClientReportService.getCharts":
                    return Charts(Find(session, (string)args[0]));
                case "ClientReportService.getTotalRows":
                    return Rows(Find(session, (string)args[0])).Count;
                case "ClientReportService.setRowsPerPage":
                    Find(session, (string)args[0]).RowsPerPage = (int)args[1];
                    return true;
                case "ClientReportService.getRawReportData":
                    {
                        OpenReport o = Find(session, (string)args[0]);
                        List<JArray> rows = Rows(o);
                        int size = o.RowsPerPage > 0 ? o.RowsPerPage : Math.Max(rows.Count, 1);
                        JArray fields = Fields(o);
                        return new JArray(rows.Skip(((int)args[1] - 1) * size).Take(size)
                            .Select(r => new JArray(r.Select((v, i) => CellData(v, (string)fields[i]["type"])))));
                    }
                case "ClientReportService.closeQuery":
                case "DashboardService.removeFromSession":
                case "SpreadsheetReportModule.closeQuery":
                case "CombinedQueryService.closeCombinedQuery":
                    Close(Find(session, (string)args[0]));
                    return null;
                case "CombinedQueryService.openCombinedQuery":
                    {
                        OpenReport o = Open(data, session, (string)args[0]);
                        return new JArray(o.ClientId, o.Element["id"], null, null, null, null, null, null, o.ClientId);
                    }
                case "CombinedQueryService.createSimpleReport":
                    {
                        OpenReport q = Find(session, (string)args[0]);
                        if (q.Simple == null)
                        {
                            q.Simple = Open(data, session, (string)q.Element["id"], q.Values);
                        }
                        return View(q.Simple, q.PanelId);
                    }
                case "CombinedQueryService.initFromBizViewEx":
                case "CombinedQueryService.setSimpleReportClientId":
                    Find(session, (string)args[0]);
                    Find(session, (string)args[1]);
                    return null;
                case "DashboardService.getDashboard":
                    {
                        OpenReport o = Open(data, session, (string)args[0]);
                        JToken chart = o.Report["chart"];
                        return new JObject
                        {
                            ["clientId"] = o.ClientId,
                            ["paramPanelId"] = o.PanelId,
                            ["chartDefine"] = new JObject
                            {
                                ["chartDefine"] = new JObject { ["chart"] = new JObject { ["width"] = chart?["width"] ?? 600, ["height"] = chart?["height"] ?? 400 } },
                            },
                        };
                    }
                case "DashboardService.getChartOptions":
                    {
                        OpenReport o = Find(session, (string)args[0]);
                        return new JObject
                        {
                            ["clientId"] = o.ClientId,
                            ["fieldList"] = new JArray(Fields(o).Select(f => new JObject { ["id"] = f["id"] })),
                        }.ToString(Formatting.None);
                    }
                case "ChartService.getChartData":
                    {
                        OpenReport o = Find(session, (string)args[0]);
                        return new JObject
                        {
                            ["fields"] = new JArray(Fields(o).Select(f => new JObject { ["id"] = f["id"], ["alias"] = f["alias"] })),
                            ["data"] = new JArray(Rows(o).Select(r => new JArray(r.Select(v => new JObject { ["value"] = v, ["displayValue"] = Text(v) })))),
                            ["paramsData"] = new JArray(Params(o).Select(p => new JObject { ["key"] = p["alias"], ["value"] = Value(o, p)[1] })),
                        };
                    }
                case "SpreadsheetReportModule.openQuery":
                    {
                        OpenReport o = Open(data, session, (string)args[0]);
                        return new JObject
                        {
                            ["id"] = o.Element["id"],
                            ["name"] = o.Element["name"],
                            ["alias"] = o.Element["alias"],
                            ["clientId"] = o.ClientId,
                            ["parameterPanelClientId"] = o.PanelId,
                            ["autoRefresh"] = false,
                            ["activeSheetIndex"] = 0,
                        };
                    }
                case "ParameterPanelService.getParameterPanel":
                    {
                        OpenReport o = Find(session, (string)args[0]);
                        var ps = new JObject();
                        foreach (JObject p in Params(o))
                        {
                            ps[(string)p["id"]] = ParameterJson(o, p);
                        }
                        return new JObject { ["params"] = ps };
                    }
                case "ParameterPanelService.setParamValue":
                    {
                        OpenReport o = Find(session, (string)args[0]);
                        Param(o, (string)args[1]);
                        o.Values[(string)args[1]] = new[] { (string)args[2] ?? "", (string)args[3] ?? "" };
                        return true;
                    }
                case "ParameterPanelService.getParamDefaultValue":
                    {
                        OpenReport o = Find(session, (string)args[0]);
                        return new JArray(Value(o, Param(o, (string)args[1])));
                    }
                case "ParameterPanelService.getParamStandbyValue":
                    return Param(Find(session, (string)args[0]), (string)args[1])["standBy"].DeepClone();
                case "ParameterPanelService.getRelatedOutputParameterIdList":
                    Param(Find(session, (string)args[0]), (string)args[1]);
                    return new JArray();
            }
            throw new NotSupportedException("No method " + call);
        }

        /// <summary>The export servlets: chart pictures, and the spreadsheet report's files.</summary>
        public static void HandleExport(Server server, HttpListenerContext ctx, Session session)
        {
            var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(Server.ReadBody(ctx.Request)), Encoding.UTF8);
            if (session.User == null)
            {
                Server.SendText(ctx, 403, "text/plain", "Not logged in");
                return;
            }
            OpenReport o = Find(session, form["clientId"]);
            string path = ctx.Request.Url.AbsolutePath;
            int width, height;
            int.TryParse(form["width"], out width);
            int.TryParse(form["height"], out height);
            if (path != "/vision/ssreportServlet")
            {
                Server.Send(ctx, 200, "image/png", ChartPng(o, width, height));
                return;
            }
            string paramsInfo = form["paramsInfo"];
            foreach (JObject p in string.IsNullOrEmpty(paramsInfo) ? new JArray() : JArray.Parse(paramsInfo))
            {
                Param(o, (string)p["id"]);
                o.Values[(string)p["id"]] = new[] { (string)p["value"] ?? "", (string)p["displayValue"] ?? "" };
            }
            switch (form["refreshType"])
            {
                case "EXCEL2007":
                    Server.Send(ctx, 200, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", Workbook(o, new XSSFWorkbook()));
                    break;
                case "EXCEL":
                    Server.Send(ctx, 200, "application/vnd.ms-excel", Workbook(o, new HSSFWorkbook()));
                    break;
                case "PNG":
                    Server.Send(ctx, 200, "image/png", ChartPng(o, width, height));
                    break;
                case "WORD_ACTIVESHEET":
                    Server.Send(ctx, 200, "application/vnd.openxmlformats-officedocument.wordprocessingml.document", WordFile(o, form["sheetIndex"]));
                    break;
                default:
                    Server.SendText(ctx, 400, "text/plain", "No export type " + form["refreshType"]);
                    break;
            }
        }

        /// <summary>
        /// One sheet named after the report (with a sheetField: one sheet per value of that field,
        /// named by it): the field names, then the rows.
        /// </summary>
        private static byte[] Workbook(OpenReport o, IWorkbook wb)
        {
            int sheetField = FieldIndex(o, (string)o.Report["sheetField"]);
            foreach (IGrouping<string, JArray> group in Rows(o).GroupBy(r => sheetField < 0 ? (string)o.Element["alias"] : Text(r[sheetField])))
            {
                Sheet(wb.CreateSheet(group.Key), Fields(o), group.ToList());
            }
            if (wb.NumberOfSheets == 0)
            {
                Sheet(wb.CreateSheet((string)o.Element["alias"]), Fields(o), new List<JArray>());
            }
            var ms = new MemoryStream();
            wb.Write(ms);
            return ms.ToArray();
        }

        private static void Sheet(ISheet sheet, JArray fields, List<JArray> rows)
        {
            IRow head = sheet.CreateRow(0);
            for (int c = 0; c < fields.Count; c++)
            {
                head.CreateCell(c).SetCellValue((string)fields[c]["alias"]);
            }
            for (int r = 0; r < rows.Count; r++)
            {
                IRow row = sheet.CreateRow(r + 1);
                for (int c = 0; c < fields.Count; c++)
                {
                    JToken v = rows[r][c];
                    if (v.Type == JTokenType.Float || v.Type == JTokenType.Integer)
                    {
                        row.CreateCell(c).SetCellValue((double)v);
                    }
                    else
                    {
                        row.CreateCell(c).SetCellValue(Text(v));
                    }
                }
            }
        }

        /// <summary>The report's title and its rows (with a sheetField: those of sheet sheetIndex) as a Word table.</summary>
        private static byte[] WordFile(OpenReport o, string sheetIndex)
        {
            int sheetField = FieldIndex(o, (string)o.Report["sheetField"]);
            int index;
            List<JArray> rows = Rows(o);
            if (sheetField >= 0 && int.TryParse(sheetIndex, out index))
            {
                rows = rows.GroupBy(r => Text(r[sheetField])).ElementAtOrDefault(index)?.ToList() ?? new List<JArray>();
            }
            var ms = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(ms, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var table = new W.Table(new W.TableProperties(new W.TableBorders(new W.InsideHorizontalBorder { Val = W.BorderValues.Single },
                    new W.InsideVerticalBorder { Val = W.BorderValues.Single }, new W.TopBorder { Val = W.BorderValues.Single },
                    new W.BottomBorder { Val = W.BorderValues.Single }, new W.LeftBorder { Val = W.BorderValues.Single }, new W.RightBorder { Val = W.BorderValues.Single })));
                table.AppendChild(WordRow(Fields(o).Select(f => (string)f["alias"])));
                foreach (JArray r in rows)
                {
                    table.AppendChild(WordRow(r.Select(Text)));
                }
                var title = new W.Paragraph(new W.Run(new W.RunProperties(new W.Bold()), new W.Text((string)o.Element["alias"])));
                doc.AddMainDocumentPart().Document = new W.Document(new W.Body(title, table, new W.Paragraph()));
            }
            return ms.ToArray();
        }

        private static W.TableRow WordRow(IEnumerable<string> texts)
        {
            return new W.TableRow(texts.Select(t => new W.TableCell(new W.Paragraph(new W.Run(new W.Text(t))))));
        }

        /// <summary>
        /// The report's chart over its rows: the value field summed per category, as bars or (type
        /// "line") a line; the size asked for, else the chart's own.
        /// </summary>
        private static byte[] ChartPng(OpenReport o, int width, int height)
        {
            JObject chart = o.Report["chart"] as JObject ?? new JObject();
            JArray fields = Fields(o);
            int cat = Math.Max(FieldIndex(o, (string)chart["category"]), 0);
            int val = FieldIndex(o, (string)chart["value"]);
            if (val < 0)
            {
                val = fields.ToList().FindIndex(f => (string)f["type"] != "STRING");
            }
            width = width > 0 ? width : (int?)chart["width"] ?? 600;
            height = height > 0 ? height : (int?)chart["height"] ?? 400;
            var sums = new List<KeyValuePair<string, double>>();
            foreach (JArray r in Rows(o))
            {
                string key = Text(r[cat]);
                int i = sums.FindIndex(s => s.Key == key);
                double v = val < 0 ? 1 : (double)r[val];
                if (i < 0)
                {
                    sums.Add(new KeyValuePair<string, double>(key, v));
                }
                else
                {
                    sums[i] = new KeyValuePair<string, double>(key, sums[i].Value + v);
                }
            }
            using (var bmp = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                using (var font = new Font(System.Drawing.FontFamily.GenericSansSerif, 9))
                {
                    g.Clear(Color.White);
                    g.DrawString((string)o.Element["alias"], font, Brushes.Black, 10, 5);
                    int left = 40, top = 30, bottom = height - 25, right = width - 10;
                    g.DrawLine(Pens.Black, left, bottom, right, bottom);
                    g.DrawLine(Pens.Black, left, top, left, bottom);
                    double max = sums.Count == 0 ? 1 : Math.Max(sums.Max(s => s.Value), 1e-9);
                    float step = sums.Count == 0 ? 0 : (float)(right - left) / sums.Count;
                    PointF? last = null;
                    for (int i = 0; i < sums.Count; i++)
                    {
                        float h = (float)(sums[i].Value / max * (bottom - top));
                        float x = left + i * step;
                        if ((string)chart["type"] == "line")
                        {
                            var point = new PointF(x + step / 2, bottom - h);
                            if (last != null)
                            {
                                g.DrawLine(Pens.SteelBlue, last.Value, point);
                            }
                            g.FillEllipse(Brushes.SteelBlue, point.X - 3, point.Y - 3, 6, 6);
                            last = point;
                        }
                        else
                        {
                            g.FillRectangle(Brushes.SteelBlue, x + step * 0.15f, bottom - h, step * 0.7f, h);
                        }
                        g.DrawString(sums[i].Key, font, Brushes.Black, x + 2, bottom + 4);
                    }
                }
                var ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
