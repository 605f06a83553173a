/*
 * Groups shared engine constants as compile-time values: three float timings and one integer size
 * of 8.
 */
namespace CalteRia.Data;

public class GlobalEngineSettings
{
    public const float AttackFreezeDuration = 0.1f;
    public const float DamageTakerInvulnerabilityDuration = 1.0f;
    public const float DamageTakerInvulnerabilityBlinkFrequency = 0.05f;
    public const int VictimVulnerabilityBoxCollisionsDetectedSize = 8;
}
