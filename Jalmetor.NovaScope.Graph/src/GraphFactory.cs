/*
 * Turns a GraphToolData object into the matching interactive GraphTool. It switches on the
 * object's ToolType and then uses an as-cast to check that the object has the runtime type that
 * tool's constructor takes. Every zoom variant takes GraphToolDataZoom, while pan, marker
 * selection, region selection, cursor setting and range selection each need their own data class.
 * A null data object or a type mismatch is logged and gives null, EGraphTool.None gives null
 * without logging, and a ToolType outside the listed cases throws. Callers therefore have to cope
 * with both a null tool and an exception.
 */
using System;
using Jalmetor.NovaScope.Graph.Tool;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.ViewModel.Graph;

namespace Jalmetor.NovaScope.Graph
{
    /// <summary>
    /// Holds no state, and its one method builds a new tool on every call, so two calls with the
    /// same data object give two separate tool objects built around that same object.
    /// </summary>
    internal static class GraphFactory
    {
        /// <summary>
        /// Only data is validated; graphControl is not checked here and is handed to the chosen
        /// constructor as given.
        /// </summary>
        public static GraphTool CreateGraphTool(GraphControl graphControl, GraphToolData data)
        {
            if (data != null)
            {
                // ToolType is read only after the null check above, so the switch itself can never
                // dereference a null data object.
                switch (data.ToolType)
                {
                    // None falls through to the final return null without logging, unlike a
                    // null or mistyped data object.
                    case EGraphTool.None:
                        break;
                    case EGraphTool.Zoom:
                        // An as-cast gives null instead of throwing when the runtime type differs,
                        // which sends a ToolType that disagrees with its data class into the
                        // logged null return below rather than into an InvalidCastException.
                        var dataZoom = data as GraphToolDataZoom;
                        if (dataZoom != null)
                        {
                            return new GraphToolZoom(graphControl, dataZoom);
                        }
                        else
                        {
                            Logger.Error($"{nameof(GraphFactory)}.{nameof(CreateGraphTool)}: data was not of type {nameof(GraphToolDataZoom)}");
                            return null;
                        }
                    case EGraphTool.ZoomRange:
                        // ZoomRange needs the same GraphToolDataZoom class as Zoom, so one zoom
                        // data object can back either tool; only the class of the constructed tool
                        // differs between the two cases.
                        var dataZoomRange = data as GraphToolDataZoom;
                        if (dataZoomRange != null)
                        {
                            return new GraphToolZoomRange(graphControl, dataZoomRange);
                        }
                        else
                        {
                            Logger.Error($"{nameof(GraphFactory)}.{nameof(CreateGraphTool)}: data was not of type {nameof(GraphToolDataZoom)}");
                            return null;
                        }
                    // ZoomIn, ZoomOut and ZoomTrace all build the same GraphToolZoomFactor, so the
                    // direction or reset must already be set on the data object; the tool itself
                    // only supplies the click position.
                    case EGraphTool.ZoomIn:
                        var dataZoomIn = data as GraphToolDataZoom;
                        if (dataZoomIn != null)
                        {
                            return new GraphToolZoomFactor(graphControl, dataZoomIn);
                        }
                        else
                        {
                            Logger.Error($"{nameof(GraphFactory)}.{nameof(CreateGraphTool)}: data was not of type {nameof(GraphToolDataZoom)}");
                            return null;
                        }
                    case EGraphTool.ZoomOut:
                        var dataZoomOut = data as GraphToolDataZoom;
                        if (dataZoomOut != null)
                        {
                            return new GraphToolZoomFactor(graphControl, dataZoomOut);
                        }
                        else
                        {
                            Logger.Error($"{nameof(GraphFactory)}.{nameof(CreateGraphTool)}: data was not of type {nameof(GraphToolDataZoom)}");
                            return null;
                        }
                    case EGraphTool.ZoomTrace:
                        var dataZoomHome = data as GraphToolDataZoom;
                        if (dataZoomHome != null)
                        {
                            return new GraphToolZoomFactor(graphControl, dataZoomHome);
                        }
                        else
                        {
                            Logger.Error($"{nameof(GraphFactory)}.{nameof(CreateGraphTool)}: data was not of type {nameof(GraphToolDataZoom)}");
                            return null;
                        }
                    case EGraphTool.ZoomFull:
                        // GraphToolZoomFull runs the data's Execute on a left release inside the
                        // draw area without setting any zoom field, so whatever the data object
                        // holds at that moment decides the result.
                        var dataZoomFull = data as GraphToolDataZoom;
                        if (dataZoomFull != null)
                        {
                            return new GraphToolZoomFull(graphControl, dataZoomFull);
                        }
                        else
                        {
                            Logger.Error($"{nameof(GraphFactory)}.{nameof(CreateGraphTool)}: data was not of type {nameof(GraphToolDataZoom)}");
                            return null;
                        }
                    case EGraphTool.ZoomRegion:
                        // ZoomRegion also accepts only GraphToolDataZoom, and a mismatch logs the
                        // same GraphToolDataZoom message as the other zoom cases, so the log line
                        // alone does not show which zoom tool was requested.
                        var dataZoomRegion = data as GraphToolDataZoom;
                        if (dataZoomRegion != null)
                        {
                            return new GraphToolZoomRegion(graphControl, dataZoomRegion);
                        }
                        else
                        {
                            Logger.Error($"{nameof(GraphFactory)}.{nameof(CreateGraphTool)}: data was not of type {nameof(GraphToolDataZoom)}");
                            return null;
                        }
                    case EGraphTool.Pan:
                        // Pan and the selection and cursor tools below each check for their own
                        // data class, and each error message names that class, so a log line shows
                        // which type was expected.
                        var graphToolPan = data as GraphToolDataPan;
                        if (graphToolPan != null)
                        {
                            return new GraphToolPan(graphControl, graphToolPan);
                        }
                        else
                        {
                            Logger.Error($"{nameof(GraphFactory)}.{nameof(CreateGraphTool)}: data was not of type {nameof(GraphToolDataPan)}");
                            return null;
                        }

                    case EGraphTool.SelectMarker:
                        var graphToolSelectMarker = data as GraphToolDataSelectMarker;
                        if (graphToolSelectMarker != null)
                        {
                            return new GraphToolSelectMarker(graphControl, graphToolSelectMarker);
                        }
                        else
                        {
                            Logger.Error($"{nameof(GraphFactory)}.{nameof(CreateGraphTool)}: data was not of type {nameof(GraphToolDataSelectMarker)}");
                            return null;
                        }

                    case EGraphTool.SelectRegion:
                        var graphToolSelectRegion = data as GraphToolDataSelectRegion;
                        if (graphToolSelectRegion != null)
                        {
                            return new GraphToolSelectRegion(graphControl, graphToolSelectRegion);
                        }
                        else
                        {
                            Logger.Error($"{nameof(GraphFactory)}.{nameof(CreateGraphTool)}: data was not of type {nameof(GraphToolDataSelectRegion)}");
                            return null;
                        }

                    case EGraphTool.SetCursor:
                        var graphToolSetCursor = data as GraphToolDataSetCursor;
                        if (graphToolSetCursor != null)
                        {
                            return new GraphToolSetCursor(graphControl, graphToolSetCursor);
                        }
                        else
                        {
                            Logger.Error($"{nameof(GraphFactory)}.{nameof(CreateGraphTool)}: data was not of type {nameof(GraphToolDataSetCursor)}");
                            return null;
                        }

                    case EGraphTool.SelectRange:
                        var graphToolSelectRange = data as GraphToolDataSelectRange;
                        if (graphToolSelectRange != null)
                        {
                            return new GraphToolSelectRange(graphControl, graphToolSelectRange);
                        }
                        else
                        {
                            Logger.Error($"{nameof(GraphFactory)}.{nameof(CreateGraphTool)}: data was not of type {nameof(GraphToolDataSelectRange)}");
                            return null;
                        }
                    // A ToolType not listed above, such as an integer cast to EGraphTool that
                    // matches no member, throws ArgumentException with the value in the message
                    // instead of being logged, so unlike every case above it reaches the caller as
                    // an exception.
                    default:
                        throw new ArgumentException("invalid tool '" + data.ToolType.ToString() + "'");
                }
            }
            else
            {
                // A null data object is only logged and then falls through to the shared null
                // return, so no tool is created and nothing is thrown.
                Logger.Error($"{nameof(GraphFactory)}.{nameof(CreateGraphTool)}: data was null");
            }
            // Reached only by EGraphTool.None and by null data; every other path has already
            // returned or thrown before this point.
            return null;
        }
    }
}
