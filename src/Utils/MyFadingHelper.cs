/*
 * Eases an alpha value between 0 and 1 over time. A start method records the current alpha as the
 * starting point and shortens the duration in proportion to the distance left, and Update, called
 * with the elapsed time, moves alpha along the curve until it snaps to the target.
 */
using VRageMath;

namespace Medieval.Utils
{
    public class MyFadingHelper
    {
        float m_fadeDuration;
        float m_fadeTime;
        float m_fromValue;
        float m_targetValue;

        public float CurrentAlpha { get; set; }

        public MyFadingHelper()
        {
            CurrentAlpha = 0;
        }

        public void StartFadeIn(float maxDuration = 0.25f)
        {
            m_fromValue = CurrentAlpha;
            m_targetValue = 1;

            // Only the remaining distance is timed: from alpha 0.6 with the default 0.25 the fade
            // lasts 0.25 × 0.4 = 0.1.
            m_fadeDuration = maxDuration * (1 - CurrentAlpha);
            m_fadeTime = 0;
        }

        public void StartFadeOut(float maxDuration = 0.25f)
        {
            m_fromValue = CurrentAlpha;
            m_targetValue = 0;

            // Fading out from alpha 0 gives a zero duration, so the next Update jumps straight to
            // the target.
            m_fadeDuration = maxDuration * CurrentAlpha;
            m_fadeTime = 0;
        }

        public void Update(float deltaTime)
        {
            m_fadeTime += deltaTime;

            // Once the duration is reached, alpha is set exactly to the target; this branch also
            // covers a zero duration, so the division below never divides by zero.
            if (m_fadeTime < m_fadeDuration)
            {
                double t = (m_fadeTime / m_fadeDuration);
                // Fading out uses t², which starts slowly; fading in uses 1 − (1 − t)², which
                // starts quickly. At t = 0.5 these give 0.25 and 0.75.
                if (m_targetValue < m_fromValue)
                    t *= t;
                else
                {
                    t = 1 - t; t *= t; t = 1 - t;
                }
                CurrentAlpha = (float)MathHelper.Lerp(m_fromValue, m_targetValue, t);
            }
            else
            {
                CurrentAlpha = m_targetValue;
            }
        }
    }
}
