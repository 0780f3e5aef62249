/*
 * Reads a shape's chart, or whether it has one, for Word inline shapes and PowerPoint shapes. When
 * the host's ApplicationVersion is 12, each method first tries the typed NetOffice property. If
 * that throws, it falls back to a late-bound IDispatch call on the raw COM object, using a fixed
 * DISPID. For other versions the property is read directly. The class keeps no state, so its
 * methods can be called in any order.
 */
using System;
using System.Runtime.InteropServices;
using NetOffice.WordApi;
using NetOffice.OfficeApi.Enums;
using System.Runtime.InteropServices.ComTypes;
using DISPPARAMS = System.Runtime.InteropServices.ComTypes.DISPPARAMS;
using EXCEPINFO = System.Runtime.InteropServices.ComTypes.EXCEPINFO;
using NetOffice.PowerPointApi;

namespace PelraVio
{
    class ComUtil
    {
        /// <summary>
        /// 根据图表,使用不同版本的word获取chart对象
        /// </summary>
        /// 
        public static NetOffice.WordApi.Chart GetChart(WordActionHandler handler, InlineShape shape)
        {
            // Only version 12 gets the try-and-fallback path. In every other case, an exception
            // from shape.Chart reaches the caller unchanged.
            if(handler.ApplicationVersion == 12)
            {
                NetOffice.WordApi.Chart chart;
                try
                {
                    chart = shape.Chart;
                }
                catch 
                {
                    // The fallback skips the wrapper's own binding and calls the underlying COM
                    // object by DISPID. If the IDispatch cast or Invoke fails, that exception is
                    // not caught here and leaves the method.
                    IDispatch dispatch = (IDispatch)shape.UnderlyingObject;
                    Guid iid = Guid.Empty;
                    DISPPARAMS dispParams = new DISPPARAMS();
                    EXCEPINFO excepInfo = new EXCEPINFO();
                    object result;
                    // IDispatch needs an empty Guid as riid. Flag 2 is DISPATCH_PROPERTYGET, and
                    // the empty DISPPARAMS means the property getter is called with no arguments;
                    // lcid is 0.
                    dispatch.Invoke(149, ref iid, 0, 2, ref dispParams, out result, ref excepInfo, null);
                    // Wrapping the raw result in a COMObject gives callers the same NetOffice
                    // Chart type that the direct property path returns.
                    chart = new NetOffice.WordApi.Chart(new NetOffice.COMObject(result));
                }
                return chart;
            }
            else
                return shape.Chart;
        }

        public static MsoTriState HasChart(WordActionHandler handler, InlineShape shape)
        {
            if(handler.ApplicationVersion == 12)
            {
                MsoTriState hasChart;
                try
                {
                    hasChart = shape.HasChart;
                }
                catch 
                {
                    IDispatch dispatch = (IDispatch)shape.UnderlyingObject;
                    Guid iid = Guid.Empty;
                    DISPPARAMS dispParams = new DISPPARAMS();
                    EXCEPINFO excepInfo = new EXCEPINFO();
                    object result;
                    dispatch.Invoke(148, ref iid, 0, 2, ref dispParams, out result, ref excepInfo, null);
                    // Invoke returns the tri-state as a boxed integer, and the cast turns it into
                    // the enum that the typed HasChart property yields.
                    hasChart = (MsoTriState)result;
                }
                return hasChart;
            }
            else
                return shape.HasChart;
        }

        public static NetOffice.PowerPointApi.Chart GetChart(PowerPointActionHandler handler, NetOffice.PowerPointApi.Shape shape)
        {
            if(handler.ApplicationVersion == 12)
            {
                NetOffice.PowerPointApi.Chart chart;
                try
                {
                    chart = shape.Chart;
                }
                catch 
                {
                    IDispatch dispatch = (IDispatch)shape.UnderlyingObject;
                    Guid iid = Guid.Empty;
                    DISPPARAMS dispParams = new DISPPARAMS();
                    EXCEPINFO excepInfo = new EXCEPINFO();
                    object result;
                    // This repeats the Word GetChart fallback, but with the PowerPoint Shape
                    // DISPID for Chart.
                    dispatch.Invoke(2021, ref iid, 0, 2, ref dispParams, out result, ref excepInfo, null);
                    chart = new NetOffice.PowerPointApi.Chart(new NetOffice.COMObject(result));
                }
                return chart;
            }
            else
                return shape.Chart;
        }

        public static MsoTriState HasChart(PowerPointActionHandler handler, NetOffice.PowerPointApi.Shape shape)
        {
            if(handler.ApplicationVersion == 12)
            {
                MsoTriState hasChart;
                try
                {
                    hasChart = shape.HasChart;
                }
                catch 
                {
                    IDispatch dispatch = (IDispatch)shape.UnderlyingObject;
                    Guid iid = Guid.Empty;
                    DISPPARAMS dispParams = new DISPPARAMS();
                    EXCEPINFO excepInfo = new EXCEPINFO();
                    object result;
                    // PowerPoint Shape uses DISPID 2020 for HasChart, next to 2021 for Chart, as
                    // the Word overloads pair 148 and 149.
                    dispatch.Invoke(2020, ref iid, 0, 2, ref dispParams, out result, ref excepInfo, null);
                    hasChart = (MsoTriState)result;
                }
                return hasChart;
            }
            else
                return shape.HasChart;
        }

    }
}
