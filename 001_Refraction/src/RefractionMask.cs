/*
 * Draws the ball either with a plain effect or with a refraction effect that distorts a scene
 * texture through a bump map and limits the result with an alpha mask. IsDrawingRefraction chooses
 * the path in Draw. The two-argument Draw always takes the refraction path, using render targets
 * the caller supplies.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Refraction
{
    public class RefractionMask : Actor
    {
        /// <summary>
        /// The second shader, used only on the refraction paths. _effect holds the plain shader.
        /// </summary>
        private Effect _refractionEffect;
        private Texture2D _displacementMap;
        private QuadRenderComponent quadRenderer;

        /// <summary>
        /// Scene and AlphaMask are both created at viewport size in LoadContent, and they are
        /// sampled only when IsDrawingRefraction is true.
        /// </summary>
        public RenderTarget2D Scene;
        public RenderTarget2D AlphaMask;

        private float _refractionScale = 0.1f;
        public bool IsDrawingRefraction = false;

        public RefractionMask(Game game, Vector3 position) : base(game, position)
        {
            // Adding the quad renderer to the game's components lets the game run its LoadContent
            // along with the other components.
            quadRenderer = new QuadRenderComponent(base.Game);
            base.Game.Components.Add(quadRenderer);
        }

        protected override void LoadContent()
        {
            _effect = base.Game.Content.Load<Effect>("Shaders/RefractionMaskEffect");
            _model = base.Game.Content.Load<Model>("Models/ball");
            _refractionEffect = base.Game.Content.Load<Effect>("Shaders/RefractioningMaskEffect");
            _displacementMap = base.Game.Content.Load<Texture2D>("Textures/bumpMap");
            _refractionEffect.Parameters["DisplacementMap"].SetValue(_displacementMap);

            // Both targets get a 24-bit depth buffer with 8 bits of stencil.
            Scene = new RenderTarget2D(base.GraphicsDevice, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height, false,
                                    SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            AlphaMask = new RenderTarget2D(base.GraphicsDevice, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height, false,
                                    SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            _refractionScale = MathHelper.Clamp(_refractionScale, 0, 1);
            _effect.Parameters["View"].SetValue(Camera.view);
            _effect.Parameters["Projection"].SetValue(Camera.projection);

            // The shader receives the shared static RefractionScale that the keys adjust.
            _refractionEffect.Parameters["RefractionScale"].SetValue(RefractionScale);
            _refractionEffect.Parameters["View"].SetValue(Camera.view);
            _refractionEffect.Parameters["Projection"].SetValue(Camera.projection);
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // With the flag set, the ball samples the stored Scene and AlphaMask. Otherwise it is
            // drawn with the plain _effect and no scene input.
            if(IsDrawingRefraction)
            {
                Matrix world = Matrix.CreateScale(5)
                       * Matrix.CreateTranslation(Position);
                _refractionEffect.Parameters["SceneTexture"].SetValue(Scene);
                _refractionEffect.Parameters["AlphaMask"].SetValue(AlphaMask);

                DrawModel(world, _refractionEffect);
            }
            else
            {
                Matrix world = Matrix.CreateScale(5)
                     * Matrix.CreateTranslation(Position);

                DrawModel(world);
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws the refraction path with the given targets and leaves the Scene and AlphaMask
        /// fields unchanged. It does not call base.Draw.
        /// </summary>
        public void Draw(RenderTarget2D scene, RenderTarget2D alphaMask)
        {
            Matrix world = Matrix.CreateScale(5)
                    * Matrix.CreateTranslation(Position);
            _refractionEffect.Parameters["SceneTexture"].SetValue(scene);
            _refractionEffect.Parameters["AlphaMask"].SetValue(alphaMask);

            DrawModel(world, _refractionEffect);
        }
    }
}
