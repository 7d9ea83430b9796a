/*
 * Records one pen stroke as a list of StrokePoint objects plus parallel X, Y, pressure and
 * event-time lists, and keeps derived geometry (bounding box, coordinate sums, arc length) up to
 * date as points arrive. AddStrokePoint grows all of these incrementally, offset shifts them
 * together, ClearStrokePoints resets them, and applyFilter smooths the coordinate lists once and
 * rebuilds everything else from them. Any code that edits one list must keep the others and the
 * derived values in step, because getters such as getCOG and getBoundingRegion read only the
 * cached values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Windows.Foundation;

using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.model {
    public class Stroke {
        /// <summary>
        /// Point objects here are the same instances passed to AddStrokePoint, so offset also moves
        /// the caller's objects.
        /// </summary>
        private List<StrokePoint> m_strokePoints;
        /// <summary>
        /// Running total of all offset calls; cleared by ClearStrokePoints.
        /// </summary>
        private Point mOffset = new Point(0, 0);
        /// <summary>
        /// Start at the opposite infinities so the first added point replaces all four; an empty
        /// stroke therefore reports an inverted, infinite box.
        /// </summary>
        protected double minX, minY, maxX, maxY;
        private Pen m_pen;
        private InputMode m_strokeInputMode;
        private string m_customizedProperty;
        private MotionEvent.SourceType m_strokeInputSource;
        private bool m_smoothApplied;

        protected List<double> mX;
        protected List<double> mY;
        /// <summary>
        /// Sums of all X and Y values, kept so the centre of gravity needs no pass over the points.
        /// </summary>
        protected double x_tot, y_tot;
        protected long draw_time;
        protected Guid id;
        protected List<double> mPressure;
        protected List<long> mEventTime;
        protected double arcLength;
        /// <summary>
        /// Count of points added through AddStrokePoint or the range constructor; applyFilter loops
        /// up to this value.
        /// </summary>
        protected int m_PointCount;
        protected long m_timeStamp;

        public Stroke() {
            m_strokePoints = new List<StrokePoint>();
            mX = new List<double>();
            mY = new List<double>();
            minX = Double.PositiveInfinity;
            minY = Double.PositiveInfinity;
            maxX = Double.NegativeInfinity;
            maxY = Double.NegativeInfinity;
            mPressure = new List<double>();
            mEventTime = new List<long>();           
            m_pen = new Pen();
            id = Guid.NewGuid();
        }

        /// <summary>
        /// Deep-copies the points and copies the cached geometry, but gets a new Guid from this()
        /// and assigns the pen field directly, so the Settings registration in the pen setter does
        /// not run.
        /// </summary>
        public Stroke(Stroke stroke) : this() {
            if(stroke != null) {
                foreach(StrokePoint sp in stroke.m_strokePoints) {
                    m_strokePoints.Add(new StrokePoint(sp));
                }
                minX = stroke.minX;
                minY = stroke.minY;
                maxX = stroke.maxX;
                maxY = stroke.maxY;
                x_tot = stroke.x_tot;
                y_tot = stroke.y_tot;
                mPressure.AddRange(stroke.mPressure);
                mEventTime.AddRange(stroke.mEventTime);
                arcLength = stroke.arcLength;
                m_PointCount = stroke.m_PointCount;
                m_timeStamp = stroke.m_timeStamp;
                mX.AddRange(stroke.mX);
                mY.AddRange(stroke.mY);
                draw_time = stroke.m_timeStamp;
                m_pen = stroke.pen;
                m_customizedProperty = stroke.m_customizedProperty;
                m_strokeInputMode = stroke.m_strokeInputMode;
                m_strokeInputSource = stroke.m_strokeInputSource;
            }
        }

        /// <summary>
        /// Copies points from start up to but not including end, rebuilding bounds, sums and arc
        /// length as AddStrokePoint does; both indices must be valid for the source lists.
        /// </summary>
        public Stroke(Stroke stroke, int start, int end) : this() {
            if(stroke != null) {
                // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds since the
                // fixed reference instant; getAge and AddStrokePoint use the same formula.
                m_timeStamp = decimal.ToInt64(decimal.Divide(DateTime.Now.Ticks - new DateTime(1970, 1, 1, 8, 0, 0).Ticks, 10000));
                // Age is measured from the source stroke's start, while m_timeStamp records when
                // this copy was made.
                draw_time = stroke.m_timeStamp;
                m_pen = stroke.pen;
                m_customizedProperty = stroke.m_customizedProperty;
                m_strokeInputMode = stroke.m_strokeInputMode;
                m_strokeInputSource = stroke.m_strokeInputSource;
                for(int i = start; i < end; i++) {
                    double X = stroke.getX(i);
                    double Y = stroke.getY(i);
                    double pressure = stroke.getPressure(i);
                    long eventTime = stroke.getPointEventTime(i);
                    mX.Add(X);
                    mY.Add(Y);
                    mPressure.Add(pressure);
                    mEventTime.Add(eventTime);

                    m_strokePoints.Add(new StrokePoint(stroke.m_strokePoints[i]));
                    m_PointCount++;
                    // The first copied point seeds all four bounds directly instead of comparing
                    // against the infinities.
                    if(m_PointCount == 1) {
                        maxX = X;
                        maxY = Y;
                        minX = X;
                        minY = Y;
                    } else {
                        if(X > maxX) {
                            maxX = X;
                        }
                        if(Y > maxY) {
                            maxY = Y;
                        }
                        if(X < minX) {
                            minX = X;
                        }
                        if(Y < minY) {
                            minY = Y;
                        }
                    }
                    x_tot += X;
                    y_tot += Y;
                    // For points (0,0) then (3,4): tX = -3, tY = -4, so 5 is added to the arc
                    // length.
                    if(m_PointCount > 1) {

                        double lastX = mX[m_PointCount - 2];
                        double lastY = mY[m_PointCount - 2];
                        double tX = lastX - X;
                        double tY = lastY - Y;
                        arcLength += Math.Sqrt(tX * tX + tY * tY);
                    }
                }
            }
        }

        public Stroke(Pen pen) : this() {
            m_pen = pen;
        }

        public List<StrokePoint> StrokePoints { get { return m_strokePoints; } }

        public StrokePoint GetLastPoint() {
            // Returns a copy; an empty stroke makes the index -1 and the list indexer throws.
            return new StrokePoint(m_strokePoints[m_strokePoints.Count - 1]);
        }

        public List< double > getXList() {
            return new List< double >(mX);
        }

        public List< double > getYList() {
            return new List< double >( mY );
        }

        public BoundingRegion getBoundingRegion() {
            return new BoundingRegion(minX, minY, maxX, maxY);
        }

        public double getArcLength() {
            return arcLength;
        }

        public int getPointCount() {
            return m_strokePoints.Count;
        }

        /// <summary>
        /// Mean of all points; on an empty stroke both sums and the count are 0, so each coordinate
        /// is NaN.
        /// </summary>
        public Point getCOG() {
            return new Point(x_tot / getPointCount(), y_tot / getPointCount());
        }

        /// <summary>
        /// Horizontal centre of gravity paired with the smallest Y value.
        /// </summary>
        public Point getInsertionPoint() {
            return new Point(x_tot / getPointCount(), minY);
        }

        public long getAge() {
            return decimal.ToInt64(decimal.Divide(DateTime.Now.Ticks - new DateTime(1970, 1, 1, 8, 0, 0).Ticks, 10000)) - draw_time;
        }

        public long getTimeStamp() {
            return m_timeStamp;
        }

        public double getX( int i ) {
            return mX[i];
        }

        public double getY( int i ) {
            return mY[i];
        }

        public double getminX() {
            return minX;
        }

        public double getminY() {
            return minY;
        }

        public double getmaxX() {
            return maxX;
        }

        public double getmaxY() {
            return maxY;
        }
        public double getPressure(int i) {
            return mPressure[i];
        }
        public long getPointEventTime(int i) {
            // Returns 0 for any index past the recorded times; AddStrokePoint records no event
            // times, so strokes built point by point always give 0 here.
            if(mEventTime != null && mEventTime.Count > i) {
                return mEventTime[i];
            }
            return 0;
        }
        public InputMode InputMode {
            get {
                return m_strokeInputMode;
            }
            set {
                m_strokeInputMode = value;
            }
        }

        public string CustomizedProperty {
            get {
                return m_customizedProperty;
            }
            set {
                m_customizedProperty = value;
            }
        }

        public Pen pen
        {

            get
            {
                return m_pen;
            }

            // Only a different pen reference is registered with Settings, under the stroke's
            // current input source, so set InputSource before pen.
            set
            {
                if (value == m_pen)
                {
                    return;
                }
                m_pen = value;
                Settings.GetInstance().AddPen(m_pen, m_strokeInputSource);
            }
        }

        public Guid ID
        {
            get
            {
               return id;
            }
        }

        public MotionEvent.SourceType InputSource
        {
            get { return m_strokeInputSource; }
            set { m_strokeInputSource = value; }
        }

        /// <summary>
        /// The timestamp is taken when the stroke is empty, even if sp is null and nothing is then
        /// added.
        /// </summary>
        internal void AddStrokePoint( StrokePoint sp ) {
            if (m_PointCount == 0)
            {
                m_timeStamp = decimal.ToInt64(decimal.Divide(DateTime.Now.Ticks - new DateTime(1970, 1, 1, 8, 0, 0).Ticks, 10000));
            }
            if ( sp == null ) return;
            mX.Add( sp.X );
            mY.Add( sp.Y );
            mPressure.Add(sp.Pressure);
            m_PointCount++;

            if ( sp.X > maxX)  {
                maxX = sp.X;
            }
            if ( sp.Y > maxY)  {
                maxY = sp.Y;
            }
            if ( sp.X < minX)  {
                minX = sp.X;
            }
            if ( sp.Y < minY)  {
                minY = sp.Y;
            }
            x_tot += sp.X;
            y_tot += sp.Y;
            m_strokePoints.Add(sp);

            // accumulate the arc length of the stroke
            if (m_PointCount > 1) {
                double lastX = mX[m_PointCount - 2];
                double lastY = mY[m_PointCount - 2];
                double tX = lastX - sp.X;
                double tY = lastY - sp.Y;
                arcLength += Math.Sqrt(tX * tX + tY * tY);
            }
        }

        /// <summary>
        /// Shifting every point by dx moves each cached value by the same amount; with 3 points and
        /// dx = 2, x_tot grows by 6, so getCOG moves by 2.
        /// </summary>
        public void offset( double dx, double dy ) {

            mOffset.X += dx;
            mOffset.Y += dy;

            foreach (StrokePoint p in m_strokePoints) {
                p.X += dx;
                p.Y += dy;
            }

            for( int i = 0; i< mX.Count; i++)
            {
                mX[i] += dx;
            }

            for( int i = 0; i< mY.Count; i++)
            {
                mY[i] += dy;
            }
            maxX += dx;
            minX += dx;
            maxY += dy;
            minY += dy;
            x_tot += dx * m_PointCount;
            y_tot += dy * m_PointCount;
        }

        /// <summary>
        /// Returns the geometry to its just-constructed state while keeping pen, id and input
        /// settings; the next AddStrokePoint sets a new timestamp because the count is back to 0.
        /// </summary>
        internal void ClearStrokePoints() {
            if (m_strokePoints != null) {
                m_strokePoints.Clear();
                mOffset.X = mOffset.Y = 0;
                mX.Clear();
                mY.Clear();
                minX = Double.PositiveInfinity;
                minY = Double.PositiveInfinity;
                maxX = Double.NegativeInfinity;
                maxY = Double.NegativeInfinity;
                x_tot = 0;
                y_tot = 0;
                mPressure.Clear();
                mEventTime.Clear();
                arcLength = 0.0f;
                m_PointCount = 0;
            }
        }

        internal void setSmoothApplied( bool smoothApplied ) {
            this.m_smoothApplied = smoothApplied;
        }

        internal void setTimeStamp(long timeStamp) {
            m_timeStamp = timeStamp;
        }

        /// <summary>
        /// Runs at most once per stroke, guarded by m_smoothApplied; filters X, Y and pressure in
        /// place, then rebuilds the points and all derived values from the filtered lists.
        /// </summary>
        internal void applyFilter( Filter filter = Filter.GAUSSIAN_5) {
            if (!m_smoothApplied) {
                LinearFilter f = LinearFilter.Get(filter);
                f.Apply(mX);
                f.Apply(mY);
                f.Apply(mPressure);
                m_strokePoints.Clear();
                arcLength = 0.0;
                x_tot = y_tot = 0;
                for (int i = 0; i < m_PointCount; i++) {
                    double X = mX.ElementAt(i);
                    double Y = mY.ElementAt(i);
                    double pressure = mPressure.ElementAt(i);
                    // The rebuilt points have no timestamp, so their TimeStamp is 0.
                    m_strokePoints.Add(new StrokePoint(X, Y, pressure));
                    if(i == 0) {
                        maxX = X;
                        maxY = Y;
                        minX = X;
                        minY = Y;
                    } else {

                        if(X > maxX) {
                            maxX = X;
                        }
                        if(Y > maxY) {
                            maxY = Y;
                        }
                        if(X < minX) {
                            minX = X;
                        }
                        if(Y < minY) {
                            minY = Y;
                        }
                    }
                    x_tot += X;
                    y_tot += Y;
                    if (i > 0) {

                        double lastX = mX[i - 1];
                        double lastY = mY[i - 1];
                        double tX = lastX - X;
                        double tY = lastY - Y;
                        arcLength += Math.Sqrt(tX * tX + tY * tY);
                    }
                }
                m_smoothApplied = true;
            }

        }

    }
}
