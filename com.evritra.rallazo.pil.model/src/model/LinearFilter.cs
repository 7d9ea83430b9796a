using System.Collections.Generic;

namespace com.evritra.rallazo.pil.model
{
    public class LinearFilter
    {
        private readonly double[] m_kernel;

        private LinearFilter(params double[] kernel)
        {
            m_kernel = kernel;
        }

        /// <summary>
        /// GAUSSIAN_5, the only filter, weighs a value and its two neighbours on each side 6, 4, 1.
        /// </summary>
        public static LinearFilter Get(Filter filter)
        {
            return new LinearFilter(1, 4, 6, 4, 1);
        }

        /// <summary>
        /// Replaces each value in place by the weighted mean of the original values around it; near
        /// the ends only the weights that fall inside the list count.
        /// </summary>
        public void Apply(List<double> values)
        {
            double[] source = values.ToArray();
            int half = m_kernel.Length / 2;
            for (int i = 0; i < source.Length; i++)
            {
                double sum = 0, weight = 0;
                for (int k = -half; k <= half; k++)
                {
                    if (i + k >= 0 && i + k < source.Length)
                    {
                        sum += m_kernel[k + half] * source[i + k];
                        weight += m_kernel[k + half];
                    }
                }
                values[i] = sum / weight;
            }
        }
    }
}
