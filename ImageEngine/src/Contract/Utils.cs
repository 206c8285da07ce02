/*
 * Splits one conversion's linear gain polynomial between a master and a slave config that overlap,
 * and computes gains that bring two sides to equal brightness.
 */
using P1.ImageSdk;
using EngineUtils;

namespace ImageEngine.Contract
{
    public static class Utils
    {

        /// <summary>
        /// Does nothing unless the polynomial has six coefficients and a stage other than None; a
        /// wrong length is logged even when the stage is None.
        /// </summary>
        public static void SplitPolynomial(ConvertConfig config, ref ConvertConfig masterConfig, ref ConvertConfig slaveConfig, float overlap, float width)
        {
            if (config.PolynomialTransform == null)
                return;
            if (config.PolynomialTransform.Length != 6)
            {
                Logger.LogError($"{nameof(ConvertConfig)}.PolynomialTransformNormalized size is not 6!");
                return;
            }
            if (config.PolynomialTransformStage == PolynomialTransformStage.None)
                return;

            var o = overlap;
            var w = width;

            // Positive coefficients at 0 or 3 are rejected, and both split configs keep those
            // slots at 0.
            if (config.PolynomialTransform[0] > 0.0f || config.PolynomialTransform[3] > 0.0f)
            {
                Logger.LogError($"2nd order gain maps are not supported yet");
                return;
            }
            var rbgGain_d_ = config.PolynomialTransform[1];

            // Example: coefficient 1 of 0.2, width 1000, overlap 200 gives d = 0.2*1200/2/1000 =
            // 0.12; the slave constant adds 0.2*400/1000 = 0.08.
            var rbgGain_d = rbgGain_d_ * (w + o) / 2.0f / w;
            var rbgGain_c1 = config.PolynomialTransform[2] + rbgGain_d;
            var rbgGain_c2 = config.PolynomialTransform[2] + config.PolynomialTransform[1] * (w - (w + o) / 2.0f) / w;

            float[] master = { 0.0f, config.PolynomialTransform[4], config.PolynomialTransform[5], 0.0f, -rbgGain_d, rbgGain_c1 };
            float[] slave = { 0.0f, -config.PolynomialTransform[4], config.PolynomialTransform[5] + config.PolynomialTransform[4], 0.0f, rbgGain_d, rbgGain_c2 };

            masterConfig.SetPolynomialTransformationNormalized_EndPipeline(master[0], master[1], master[2], master[3], master[4], master[5]);
            slaveConfig.SetPolynomialTransformationNormalized_EndPipeline(slave[0], slave[1], slave[2], slave[3], slave[4], slave[5]);
        }

        public static (float left, float right) CalculateGain(int leftLuma, int rightLuma)
        {
            float leftGain, rightGain;

            // Raises the darker side to match: left 100, right 150 gives (1.5, 1), and equal
            // values give (1, 1). A smaller luma of 0 gives infinity, or NaN when both are 0.
            if (leftLuma < rightLuma)
            {
                leftGain = (float)rightLuma / (float)leftLuma;
                rightGain = 1f;
            }
            else
            {
                rightGain = (float)leftLuma / (float)rightLuma;
                leftGain = 1f;
            }

            return (leftGain, rightGain);
        }
    }
}
