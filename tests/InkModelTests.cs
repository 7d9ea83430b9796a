/*
 * Drives the ink model directly. It covers stroke geometry, a page controller fed by a stroke
 * builder, the gesture detector fed raw motion events, and command strokes read as gestures. The
 * class registers itself as the page observer and records each add, remove and clear in _told, so
 * a test can compare the exact order of notifications. Its static constructor installs a shared
 * settings instance, with tap, hold and stroke-hold thresholds, before any test runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using Xunit;

namespace WRITEit.Tests
{
    public class InkModelTests : PageUpdateObserver
    {
        /// <summary>
        /// Only adds, removes and clears are recorded; node updates and page completion are
        /// ignored.
        /// </summary>
        private readonly List<string> _told = new List<string>();

        public void NodeAdded(List<Node> nodelist) { _told.Add("added " + Describe(nodelist)); }
        public void NodeUpdated(List<Node> nodelist) { }
        public void NodeRemoved(List<Node> nodelist) { _told.Add("removed " + Describe(nodelist)); }
        public void PageCleared() { _told.Add("cleared"); }
        public void SetPageComplete() { }

        private static string Describe(List<Node> nodes)
        {
            // Turns each notification into its nodes' type names joined by commas, for example
            // "StrokeNode,InkWord,TextLine,WASingleParaLayout".
            return string.Join(",", nodes.Select(n => n.GetType().Name));
        }

        /// <summary>
        /// Settings' constructor reads System.Windows.SystemParameters, which mono lacks, so the
        /// shared instance is made without it and given the defaults that constructor would set.
        /// </summary>
        static InkModelTests()
        {
            // GetUninitializedObject runs no constructor, so every field not set below keeps its
            // zero or null default.
            Settings settings = (Settings)FormatterServices.GetUninitializedObject(typeof(Settings));
            // The private OnSettingChanged field is given a delegate that does nothing, so it is
            // not left null.
            typeof(Settings).GetField("OnSettingChanged", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, (OnSettingChangedDelegate)(p => { }));
            settings.TapTimerThresholdMilliseconds = 200;
            settings.MultiTapTimerThresholdMilliseconds = 500;
            settings.MultiTapMovementThreshold = 100;
            settings.HoldTimerThresholdMilliseconds = 800;
            settings.StrokeHoldTimerThresholdMilliseconds = 200;
            settings.StrokeHoldDistanceSquaredThreshold = 1;
            settings.StrokeHoldStrokeLengthSquaredMinimum = 10;
            settings.EraserPen = new Pen();
            // Storing the object in the private static singleInstance field makes it the shared
            // instance for the rest of the process.
            typeof(Settings).GetField("singleInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, settings);
        }

        /// <summary>
        /// Reads the values as x, y pairs, so it needs an even count.
        /// </summary>
        private static Stroke NewStroke(params double[] xy)
        {
            Stroke stroke = new Stroke();
            for (int i = 0; i < xy.Length; i += 2)
            {
                stroke.AddStrokePoint(new StrokePoint(xy[i], xy[i + 1]));
            }
            return stroke;
        }

        /// <summary>A stroke builder joined to the page controller as MainWindow joins them.</summary>
        private static StrokeBuilder Joined(PageController controller)
        {
            StrokeBuilder builder = new StrokeBuilder();
            builder.CommandStrokeCollected += controller.AddStrokeNodeAsGesture;
            builder.OnErase += controller.OnErase;
            builder.EndErase += controller.EndErase;
            builder.InkStrokeCollected += controller.AddStrokeNode;
            return builder;
        }

        /// <summary>
        /// The first pair starts the stroke, the middle pairs are added, and the last pair ends it.
        /// With (0, 0, 10, 20) the loop adds nothing: the stroke starts at (0,0) and ends at
        /// (10,20).
        /// </summary>
        private static void Draw(StrokeBuilder builder, InputMode mode, params double[] xy)
        {
            builder.StartStroke(MotionEvent.SourceType.Pen, mode, new StrokePoint(xy[0], xy[1]));
            for (int i = 2; i < xy.Length - 2; i += 2)
            {
                builder.AddStrokePoint(new StrokePoint(xy[i], xy[i + 1]));
            }
            builder.EndStroke(new StrokePoint(xy[xy.Length - 2], xy[xy.Length - 1]));
        }

        [Fact]
        public void StrokeKeepsBoundsLengthAndCentre()
        {
            // Points (0,0), (3,4) and (6,0) form two segments of length 5, giving an arc length of
            // 10. The centre is the mean of the points, (3, 4/3).
            Stroke stroke = NewStroke(0, 0, 3, 4, 6, 0);
            BoundingRegion bounds = stroke.getBoundingRegion();

            Assert.Equal(new[] { 0.0, 0, 6, 4 }, new[] { bounds.getLeft(), bounds.getTop(), bounds.getRight(), bounds.getBottom() });
            Assert.Equal(10, stroke.getArcLength(), 9);
            Assert.Equal(3, stroke.getCOG().X, 9);
            Assert.Equal(4.0 / 3, stroke.getCOG().Y, 9);

            // A slice counts its first point; a filtered stroke's centre is that of its filtered points.
            Assert.Equal(4.5, new Stroke(stroke, 1, 3).getCOG().X, 9);
            stroke.applyFilter();
            Assert.Equal(stroke.getXList().Average(), stroke.getCOG().X, 9);

            // A stroke marked as smoothed is not smoothed again.
            Stroke smoothed = NewStroke(0, 0, 3, 4, 6, 0);
            smoothed.setSmoothApplied(true);
            smoothed.applyFilter();
            // The y values stay 0, 4, 0, exactly as drawn.
            Assert.Equal(new[] { 0.0, 4, 0 }, smoothed.getYList());
        }

        [Fact]
        public void PageControllerGroupsStrokesIntoWordsAndLinesAndTellsItsObserver()
        {
            PageController controller = new PageController();
            controller.RegisterObserver(this, null);
            StrokeBuilder builder = Joined(controller);

            // The first two strokes are 2 apart and form one word. The third starts 80 to the
            // right, a second word on the same line. The fourth starts 80 below the first line and
            // begins a second line.
            Draw(builder, InputMode.Ink, 0, 0, 10, 20);
            Draw(builder, InputMode.Ink, 12, 0, 20, 20);
            Draw(builder, InputMode.Ink, 100, 0, 110, 20);
            Draw(builder, InputMode.Ink, 0, 100, 10, 120);
            // A second end of the last stroke collects nothing.
            builder.EndStroke(new StrokePoint(10, 120));

            NodeLayout layout = (NodeLayout)controller.GetCurrentPage().GetNodeList()[0];
            Assert.Equal(new[] { 2, 1 }, layout.GetLines().Select(l => l.getWords().Count));
            Assert.Equal(new[] { 2, 1, 1 }, layout.GetWords().Select(w => w.GetStrokeNodeList().Count));
            // Each ink stroke is announced once with its stroke node, word, line and layout, so
            // four strokes give four equal entries.
            Assert.Equal(Enumerable.Repeat("added StrokeNode,InkWord,TextLine,WASingleParaLayout", 4), _told);
            // The 10 nodes are 4 strokes, 3 words, 2 lines and the one layout.
            Assert.Equal(10, controller.GetAllNodes().Count);

            InkWord deleted = layout.GetWords()[0];
            BoundingRegion first = deleted.GetBoundingRegion();
            // Delete takes left, bottom, top and right in that order. Passing the first word's own
            // bounds removes that word, its two strokes and a line.
            controller.Delete(first.getLeft(), first.getBottom(), first.getTop(), first.getRight());
            Assert.Equal("removed StrokeNode,StrokeNode,InkWord,TextLine", _told.Last());
            Assert.Equal(2, layout.GetWords().Count);
            // A deleted word keeps its strokes: MainWindow types it after deleting it.
            Assert.Equal(2, deleted.GetStrokeNodeList().Count);

            // Clearing empties the page, yet the layout object still lists its two remaining
            // words.
            controller.ClearPage();
            Assert.True(controller.IsPageEmpty());
            Assert.Equal(2, layout.GetWords().Count);
        }

        [Fact]
        public void EraserTakesOffTheStrokesItCrosses()
        {
            PageController controller = new PageController();
            StrokeBuilder builder = Joined(controller);
            // Two strokes of 21 points each run from x 0 to x 100, one at y 100 and one at y 300.
            Draw(builder, InputMode.Ink, Enumerable.Range(0, 21).SelectMany(i => new double[] { i * 5, 100 }).ToArray());
            Draw(builder, InputMode.Ink, Enumerable.Range(0, 21).SelectMany(i => new double[] { i * 5, 300 }).ToArray());

            // A second start while the eraser is down is refused: the eraser stroke goes on.
            builder.StartStroke(MotionEvent.SourceType.Pen, InputMode.StrokeEraser, new StrokePoint(50, 90));
            builder.StartStroke(MotionEvent.SourceType.Pen, InputMode.Ink, new StrokePoint(0, 0));
            // The eraser runs at x 50 from y 90 to y 110, crossing only the stroke at y 100. The
            // one stroke left therefore has its top at 300.
            builder.EndStroke(new StrokePoint(50, 110));

            List<StrokeNode> strokes = controller.GetAllNodes().OfType<StrokeNode>().ToList();
            Assert.Equal(new[] { 300.0 }, strokes.Select(s => s.GetBoundingRegion().getTop()));
        }

        [Fact]
        public void DetectorSeesTapsDoubleTapsAndHolds()
        {
            MotionGestureDetector detector = new MotionGestureDetector();
            // Only taps and holds are enabled, so only the three handlers below can be raised.
            detector.EnabledGestures = MotionGestureDetector.GestureType.TAP | MotionGestureDetector.GestureType.HOLD;
            List<string> seen = new List<string>();
            detector.onTap += (s, tap) => seen.Add("tap " + tap.TapCount + " at " + tap.Location.X);
            detector.onHold += (s, e) => seen.Add("hold");
            detector.onHoldCompleted += (s, e) => seen.Add("hold completed");

            // Each event in the loop comes 100 after the last, from 1100 to 1400. The down and up
            // pairs give a tap and then a second tap counted as 2, both within the 500 multi-tap
            // threshold.
            long t = 1000;
            foreach (MotionEvent.ActionType action in new[] { MotionEvent.ActionType.Down, MotionEvent.ActionType.Up, MotionEvent.ActionType.Down, MotionEvent.ActionType.Up })
            {
                detector.onTouchEvent(new MotionEvent(action, 50, 60, t += 100));
            }
            // After a gap of 2000 a fresh down starts over. The move 900 later is past the 800
            // hold threshold, and the up then completes the hold.
            detector.onTouchEvent(new MotionEvent(MotionEvent.ActionType.Down, 50, 60, t += 2000));
            detector.onTouchEvent(new MotionEvent(MotionEvent.ActionType.Move, 50, 60, t += 900));
            detector.onTouchEvent(new MotionEvent(MotionEvent.ActionType.Up, 50, 60, t += 10));

            Assert.Equal(new[] { "tap 1 at 50", "tap 2 at 50", "hold", "hold completed" }, seen);
        }

        [Fact]
        public void StrokeRestingStillBeforeItIsLiftedIsAStrokeHold()
        {
            MotionGestureDetector detector = new MotionGestureDetector();
            detector.EnabledGestures = MotionGestureDetector.GestureType.STROKE_HOLD;
            List<string> seen = new List<string>();
            detector.onStrokeHold += (s, e) => seen.Add("held");
            detector.onStrokeHoldCompleted += (s, e) => seen.Add("completed");

            // The pen moves 40, a squared length of 1600, which is over the minimum of 10. It then
            // rests for 350 before it is lifted, more than the 200 stroke-hold threshold, so a
            // stroke hold is raised and then completed.
            detector.onTouchEvent(new MotionEvent(MotionEvent.ActionType.Down, 0, 0, 1000));
            detector.onTouchEvent(new MotionEvent(MotionEvent.ActionType.Move, 40, 0, 1050));
            detector.onTouchEvent(new MotionEvent(MotionEvent.ActionType.Up, 40, 0, 1400));

            Assert.Equal(new[] { "held", "completed" }, seen);
        }

        [Fact]
        public void CommandStrokesAreReadAsGesturesAndStrikeThroughOnlyErases()
        {
            PageController controller = new PageController();
            StrokeBuilder builder = Joined(controller);
            List<GestureType> read = new List<GestureType>();
            bool finished = false;
            // Each recognised command stroke adds its gesture type. The finish flag is set only
            // when the controller reports the page command finished.
            controller.OnNewCommandRecognized += packet => read.Add(packet.GestureType);
            controller.OnRecognitionPageCmdFinished += () => finished = true;

            // The seven shapes map in order to insert, insert modifier, return, tab, rightward
            // strike-through, Undefined, and BIG_X.
            Draw(builder, InputMode.Command, 0, 0, 30, 40, 60, 0);
            Draw(builder, InputMode.Command, 0, 40, 30, 0, 60, 40);
            Draw(builder, InputMode.Command, 80, 0, 80, 50, 0, 50);
            Draw(builder, InputMode.Command, 0, 50, 0, 0, 80, 0);
            Draw(builder, InputMode.Command, 0, 0, 50, 2, 100, 0);
            Draw(builder, InputMode.Command, 0, 0, 30, 30, 60, 60);
            Draw(builder, InputMode.Command, 0, 60, 30, 30, 60, 0);
            Assert.Equal(new[] { GestureType.STROKE_INSERT, GestureType.STROKE_INSERT_MODIFIER, GestureType.RETURN_OVER_INK,
                GestureType.TAB_OVER_INK, GestureType.STRIKETHROUGH_RIGHT, GestureType.Undefined, GestureType.BIG_X }, read.ToArray());

            Draw(builder, InputMode.Ink, 0, 0, 10, 20);
            Draw(builder, InputMode.Ink, 100, 0, 110, 20);
            // A line at y 10 from x -5 to 15 crosses only the first ink stroke. The strike-through
            // erases that stroke and leaves the one at x 100.
            controller.ProcessGesture(new InkGesturePacket(GestureType.STRIKETHROUGH_RIGHT,
                new List<StrokeNode> { new StrokeNode(NewStroke(-5, 10, 15, 10), true) }, true, false));
            Assert.Single(controller.GetAllNodes().OfType<StrokeNode>());
            // The finish event has not fired after the gesture. It fires on releasing the page
            // state, which also leaves the page empty.
            Assert.False(finished);
            controller.releaseCurrentPageState();
            Assert.True(finished && controller.IsPageEmpty());
        }
    }
}
