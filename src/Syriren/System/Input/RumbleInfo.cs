/*
 * Holds a rumble's two motor strengths and a remaining duration that Tick counts down; the rumble
 * is active while time remains, and Reset zeroes the duration.
 */
namespace Syriren.System.Input
{
    public class RumbleInfo
    {
        public float Duration { get; set; }

        public float LeftMotor { get; set; }
        public float RightMotor { get; set; }

        public bool Active
        {
            get { return Duration > 0; }
        }

        public void Reset()
        {
            Duration = 0;
        }

        public void Tick(float deltaTime)
        {
            if (Duration > 0)
            {
                Duration -= deltaTime;
            }
        }
    }
}
