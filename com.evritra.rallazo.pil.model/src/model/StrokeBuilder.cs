using com.evritra.rallazo.pil.nodes;
using System.Collections.Generic;

namespace com.evritra.rallazo.pil.model
{
    /// <summary>
    /// Drives one stroke at a time from start to end. While building, it shows a temporary
    /// StrokeNode to the page observer, then routes the finished stroke to the ink, command or
    /// erase events for its input mode.
    /// </summary>
    public class StrokeBuilder {

        public event StrokeCollectedDelegate InkStrokeCollected;
        public event StrokeCollectedDelegate CommandStrokeCollected;

        public event StrokeCollectedDelegate OnErase;
        public event StrokeCollectedDelegate EndErase;

        private bool m_isBuilding;
        private Stroke m_stroke;
        private StrokeNode m_strokeNode;

        private InputMode m_inputMode;
        private string m_customizedProperty;

        private com.evritra.rallazo.pil.controller_engine.PageUpdateObserver m_PageUpdateObserver;
        private List<Node> m_nodelist;


        public StrokeBuilder() {
            m_isBuilding = false;
        }

        public void RegisterPageUpdateObserver(controller_engine.PageUpdateObserver observer) {
            m_PageUpdateObserver = observer;
        }

        public void UnRegisterPageUpdateObserver() {
            m_PageUpdateObserver = null;
        }

        public void StartStroke(MotionEvent.SourceType source, InputMode mode, StrokePoint strokePoint ) {
            // A second StartStroke during a build is ignored, leaving the current stroke as it is.
            if ( m_isBuilding == false ) {
                m_isBuilding = true;
                m_stroke = new Stroke();
                m_stroke.AddStrokePoint(strokePoint);
                m_stroke.InputSource = source;               
                m_stroke.InputMode = mode;
                m_inputMode = m_stroke.InputMode;                
                if (mode == InputMode.Ink){
                    // For modes other than Ink, Command and PixelEraser, the pen stays as created
                    // by the Stroke constructor.
                    m_stroke.pen = Settings.GetInstance().GetCurrentPen(m_stroke.InputSource);
                } else if (mode == InputMode.Command) {
                    m_stroke.pen = Settings.GetInstance().CommandPen; 
                } else if (mode == InputMode.PixelEraser) {
                    m_stroke.pen = Settings.GetInstance().EraserPen; 
                }

                m_strokeNode = new StrokeNode( m_stroke, false );
                m_strokeNode.SetBuildingState(true);

                // The same list instance is passed to NodeAdded, NodeUpdated and NodeRemoved, so
                // the observer sees one node for the whole build.
                m_nodelist = new List<Node>();
                m_nodelist.Add(m_strokeNode);
                if(m_PageUpdateObserver != null) {
                    m_PageUpdateObserver.NodeAdded(m_nodelist);
                }
            }
        }

        /**
         * Adds a new point to the stroke being built and updates the geometry of its StrokeNode.
         * Returns true if the node needs a redraw, false if no stroke is being built.
         */
        public bool AddStrokePoint(StrokePoint strokePoint) {
            bool doesNodeNeedsRedraw = false;
            if (m_isBuilding == true) {
                m_stroke.AddStrokePoint(strokePoint);
                m_strokeNode.updateGeometry();
                doesNodeNeedsRedraw = true;

                if (m_PageUpdateObserver != null) {
                    m_PageUpdateObserver.NodeUpdated(m_nodelist);
                }

                if (m_inputMode == InputMode.StrokeEraser || m_inputMode == InputMode.PixelEraser) {
                    StrokeCollectedDelegate onErase = OnErase;
                    if (onErase != null) {
                        onErase(m_strokeNode);
                        // Eraser strokes are cut back to their last point after each erase
                        // callback once past 10 points, so each callback sees only the recent
                        // path. This happens only when an OnErase handler is attached.
                        if (m_stroke.getPointCount() > 10)  {
                            var lastPoint = m_stroke.GetLastPoint();
                            m_stroke.ClearStrokePoints();
                            m_stroke.AddStrokePoint(lastPoint);
                            m_strokeNode.updateGeometry();
                        }
                    }
                }
            }
            return doesNodeNeedsRedraw;
        }

        /**
         * Adds the last point to the stroke being built, optionally applies smoothing on the points list, and creates a complete StrokeNode.
         * The collected stroke is handed to the listeners for its input mode, and the building state is set to false.
         */
        public void EndStroke(StrokePoint sp) {
            // Adds nothing when not building, and a repeated EndStroke collects nothing again.
            AddStrokePoint(sp);  //add the last point
            if (m_isBuilding) {

                if ( Settings.GetInstance().StrokeApplyFilterFlag )
                {
                    m_stroke.applyFilter();
                }

                // The finished node is new, so ink and command handlers get a node other than the
                // one shown during building. Erase handlers get the building node instead.
                StrokeNode strokeNode = new StrokeNode( m_stroke , true);

                StrokeCollectedDelegate inkStrokeCollected = InkStrokeCollected;
                StrokeCollectedDelegate commandStrokeCollected = CommandStrokeCollected;
                StrokeCollectedDelegate endErase = EndErase;

                if (m_inputMode == InputMode.Ink) {
                    if ( inkStrokeCollected != null ) {
                        inkStrokeCollected( strokeNode );
                    }
                } else if (m_inputMode == InputMode.Command) {
                    if ( commandStrokeCollected != null ) {
                        commandStrokeCollected( strokeNode );
                    }
                } else if (m_inputMode == InputMode.StrokeEraser || m_inputMode == InputMode.PixelEraser) {

                    // notify the page observer to remove the temporary stroke node
                    if (m_PageUpdateObserver != null && Settings.GetInstance().DoesNotHaveLeadingQuote) {
                        m_PageUpdateObserver.NodeRemoved(m_nodelist);
                    }

                    if (endErase != null) {
                        endErase(m_strokeNode);
                    }
                }
                // The building state is cleared only after the handlers run, so IsBuilding is
                // still true inside them.
                m_isBuilding = false;
                m_strokeNode.SetBuildingState( false );
            }
        }

        /**
         * Only valid when the stroke is currently building.
         * Return the current points as a new StrokeNode marked as complete.
         * This is used to draw blinking "temp" strokes on screen, while collecting
         * new points.
         */
        public StrokeNode GetCurrentPointsAsStroke(bool asFakeCompleteStroke = true)
        {
            if ( asFakeCompleteStroke )
            {
                if (m_isBuilding == false) {
                    throw new System.InvalidOperationException("Cannot GetCurrentPointsAsStroke if the stroke is not building");
                }
                return new StrokeNode( m_stroke ,true);
            }
            else
            {
                // Passing false switches the mode to Ink, which also sets it on the current
                // stroke.
                this.InputMode = InputMode.Ink;
                return m_strokeNode;
            }

        }

        public bool IsBuilding {
            get {
                return m_isBuilding;
            }
        }

        public InputMode InputMode
        {
            get
            {
                return m_inputMode;
            }
            set
            {
                m_inputMode = value;
                // Throws NullReferenceException before any StartStroke, because m_stroke is still
                // null.
                m_stroke.InputMode = m_inputMode;
            }
        }
        public string CustomizedProperty
        {
            get
            {
                return m_customizedProperty;
            }
            set
            {
                m_customizedProperty = value;
                m_stroke.CustomizedProperty = m_customizedProperty;
            }
        }
    }
}
