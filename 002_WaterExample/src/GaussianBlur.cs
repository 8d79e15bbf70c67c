/*
 * Blurs an input texture with a 15-tap Gaussian split into a horizontal pass and a vertical pass.
 * The constructor precomputes normalized weights and texel offsets for both directions and
 * allocates two Vector4 render targets of the given size. Draw copies the input into
 * OutputRenderTarget, blurs it horizontally into TempRenderTarget, then blurs it vertically back
 * into OutputRenderTarget and returns that same target, so the next Draw overwrites its contents.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WaterExample
{
    class GaussianBlur : PostProcessor
    {
        /// <summary>
        /// Standard deviation of the Gaussian, measured in tap indices; zero turns every weight
        /// into NaN or infinity.
        /// </summary>
        private readonly float _blurAmount;

        //Settings welche an den Shader weitergegeben werden, speichern wieviel umliegender Pixel benutzt werden um den aktuellen Pixel zu verändern
        private readonly float[] _weightsH, _weightsV;
        private readonly Vector2[] _offsetsH, _offsetsV;

        public GaussianBlur(GraphicsDevice graphics, ContentManager content, float blurAmount, Texture2D texture, int globalWidth, int globalHeight)
            : base(content.Load<Effect>("Shaders/GaussianBlur"), graphics, globalWidth, globalHeight)
        {
            _blurAmount = blurAmount;
            Input = texture;
            // Horizontal steps are one viewport texel in x and none in y, and the vertical set is
            // the reverse; with a 1280-wide viewport the first pair sits at ±1.5/1280.
            CalcSettings(1.0f / graphics.Viewport.Width, 0.0f, out _weightsH, out _offsetsH);
            CalcSettings(0.0f, 1.0f / graphics.Viewport.Height, out _weightsV, out _offsetsV);
            OutputRenderTarget = new RenderTarget2D(GraphicsDevice, globalWidth, globalHeight, false, SurfaceFormat.Vector4, DepthFormat.None);
            TempRenderTarget = new RenderTarget2D(GraphicsDevice, globalWidth, globalHeight, false, SurfaceFormat.Vector4, DepthFormat.None);
        }

        private void CalcSettings(float w, float h, out float[] weights, out Vector2[] offsets)
        {
            weights = new float[15];
            offsets = new Vector2[15];
            weights[0] = GaussianFn(0);
            offsets[0] = new Vector2(0, 0);

            float total = weights[0];

            // Integer division gives 15 / 2 = 7 pairs, filling indices 1 to 14 around the centre
            // tap at index 0; pair i uses GaussianFn(i + 1) on both sides.
            for (int i = 0; i < 15 / 2; i++)
            {
                float weight = GaussianFn(i + 1);

                weights[i * 2 + 1] = weight;
                weights[i * 2 + 2] = weight;

                total += weight * 2;

                // Pair offsets run 1.5, 3.5, up to 13.5 steps, with the positive one at the odd
                // index and the negative one at the even index.
                float sampleOffset = i * 2 + 1.5f;

                Vector2 delta = new Vector2(w, h) * sampleOffset;

                //Offsets für die bessere Techinique entsprechend umrechnen
                offsets[i * 2 + 1] = delta;
                offsets[i * 2 + 2] = -delta;
            }
            //Weichzeichnen anhand der gewichteten Stärke
            for (int i = 0; i < weights.Length; i++)
            {
                // Dividing by the centre weight plus twice each pair weight makes all 15 weights
                // sum to 1, so brightness is kept and the normalising constant of GaussianFn
                // cancels out.
                weights[i] /= total;
            }
        }

        private float GaussianFn(float x)
        {
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * _blurAmount * _blurAmount)) * Math.Exp(-(x * x) / (2 * _blurAmount * _blurAmount)));
        }
        /**
         * 
         * @param:	Texture2D texture: Textur welche von einem anderen Post Processor erstellt wurde
         * Effekt wird angewendet in zwei Durchgängen.
         * Der Erste weichzeichnen anhand der horizontalen Achse und speichern des Resultats in einen ersten RenderTarget,
         * 
         * Im zweiten Teil wird zusätzlich die Vertikale Achse brücksichtigt
         */
        public override RenderTarget2D Draw(Texture2D depthTexture)
        {

            Input = depthTexture;

            // Order matters: each pass reads the target that the previous step wrote, and the
            // Texture parameter must name that source before Blur runs.
            CreateDepthTarget();
            Effect.Parameters["Offsets"].SetValue(_offsetsH);
            Effect.Parameters["Weights"].SetValue(_weightsH);
            Effect.Parameters["Texture"].SetValue(OutputRenderTarget);
            Blur(TempRenderTarget, OutputRenderTarget);

            Effect.Parameters["Offsets"].SetValue(_offsetsV);
            Effect.Parameters["Weights"].SetValue(_weightsV);
            Effect.Parameters["Texture"].SetValue(TempRenderTarget);
            Blur(OutputRenderTarget, TempRenderTarget);

            return OutputRenderTarget;
        }

        /// <summary>
        /// Draws from over the whole of to through the effect's first pass; Immediate mode keeps
        /// the applied pass active for the sprite draw, and blend and depth states are reset
        /// afterwards for later 3D drawing.
        /// </summary>
        private void Blur(RenderTarget2D to, RenderTarget2D from)
        {
            GraphicsDevice.SetRenderTarget(to);
            GraphicsDevice.Clear(Color.Black);
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            Effect.CurrentTechnique.Passes[0].Apply();
            SpriteBatch.Draw(from, new Rectangle(0, 0, GlobalWidth, GlobalHeight), Color.White);
            SpriteBatch.End();
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.SetRenderTarget(null);
        }

        private void CreateDepthTarget()
        {
            GraphicsDevice.SetRenderTarget(OutputRenderTarget);
            GraphicsDevice.Clear(Color.Black);
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            SpriteBatch.Draw(Input, new Rectangle(0, 0, GlobalWidth, GlobalHeight), Color.White);
            SpriteBatch.End();
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.SetRenderTarget(null);
        }
    }
}
