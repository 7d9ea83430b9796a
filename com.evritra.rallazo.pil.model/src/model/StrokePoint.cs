/*
 * Holds one sampled input point: position, optional timestamp and pressure. X and Y can be changed
 * after construction, which Stroke.offset relies on, while pressure and timestamp are fixed once
 * the point is built.
 */
using Windows.Foundation;

namespace com.evritra.rallazo.pil.model
{
    public class StrokePoint
    {
        private double m_x;
        private double m_y;
        private double m_timeStamp;
        /// <summary>
        /// Pressure is 1.0 unless a constructor supplies one; the timestamp is 0 unless given.
        /// </summary>
        private double m_pressure = 1.0;        

        public StrokePoint(double x, double y)
        {
            m_x = x;
            m_y = y;
        }

        public StrokePoint(double x, double y, double pressure)
        {
            m_x = x;
            m_y = y;
            m_pressure = pressure;
        }

        public StrokePoint(double x, double y, double timeStamp, double pressure)
        {
            m_x = x;
            m_y = y;
            m_timeStamp = timeStamp;
            m_pressure = pressure;
        }

        public StrokePoint(){
        }

        /// <summary>
        /// Copies all four values, timestamp included.
        /// </summary>
        public StrokePoint( StrokePoint sp ): this(sp.X, sp.Y, sp.TimeStamp ,sp.Pressure)
        {
        }

        public double X
        {
            get { return m_x; }
            set { m_x = value; }
        }

        public double Y
        {
            get { return m_y; }
            set { m_y = value; }
        }

        public double Pressure
        {
            get { return m_pressure; }
        }

        public double TimeStamp
        {
            get { return m_timeStamp; }
        }
    }
}
