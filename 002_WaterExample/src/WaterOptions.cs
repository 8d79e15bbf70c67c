/*
 * Groups settings for the water surface: grid size and cell spacing, render-target size, two wave
 * maps with scroll offsets, velocities and asset names, and the water's colour and position.
 */
using Microsoft.Xna.Framework;

namespace WaterExample
{
    public class WaterOptions
    {
        public int Width = 257;
        public int Height = 257;

        public float CellSpacing = 0.5f;
        public float WaveMapScale = 1.0f;
        public int RenderTargetSize = 512;

        public Vector2 WaveMapOffset0 = Vector2.Zero;
        public Vector2 WaveMapOffset1 = Vector2.Zero;

        public Vector2 WaveMapVelocity0;
        public Vector2 WaveMapVelocity1;

        public string WaveMapAsset0 = "Textures/waveMap0";
        public string WaveMapAsset1 = "Textures/waveMap1";

        public Vector4 WaterColor;

        public Vector3 WaterPosition;
    }
}
