/*
 * Counts a rumble duration down by frame time; the rumble is active while time remains.
 */
namespace CalteRia.Input
{
    public class RumbleInfo
    {
        public float Duration { get; set; }
        public float LeftMotor { get; set; }
        public float RightMotor { get; set; }

        public bool Active { get { return Duration > 0; } }

        public void Reset()
        {
            Duration = 0;
        }

        /// <summary>
        /// Duration can end slightly negative: 0.02 minus 0.016 twice gives −0.012, and Active is
        /// then false.
        /// </summary>
        public void Tick(float deltaTime)
        {
            if (Duration > 0)
            {
                Duration -= deltaTime;
            }
        }
    }
}
