/*
 * Numeric sound event IDs kept as static readonly values and passed to AkSoundEngine.PostEvent, as
 * the passive handler does with AkaliPassivePickup. Each value has to match an event in the bank
 * that Assets loads.
 */
namespace Akali
{
    public static class Sounds
    {
        public static readonly uint AkaliQ = 4001427076;
        public static readonly uint AkaliW = 4001427074;
        public static readonly uint AkaliW_Music = 4103858127;

        public static readonly uint AkaliPassivePickup = 2329628990;
        public static readonly uint AkaliPassiveSwing = 410736968;
        public static readonly uint AkaliAttackHit = 1265871862;
        public static readonly uint AkaliPassiveHit = 2383052597;
        public static readonly uint AkaliAttackSwing = 2884992923;

        public static readonly uint AkaliDash1 = 1502061428;
        public static readonly uint AkaliDash1Hit = 3058619754;
        public static readonly uint AkaliDash2 = 1502061431;

    }
}
