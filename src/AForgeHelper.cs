namespace CartoonizePainter
{
    public static class AForgeHelper
    {
        public const int FILTERS_COUNT = 4;
        public const int INSTAGRAM_EFFECTS_COUNT = 4;
        /// <summary>
        /// The frame masks shipped in Masks\VariousFrames, effect_0.png and on.
        /// </summary>
        public const int VARIOUS_FRAMES_COUNT = 4;
    }
}
