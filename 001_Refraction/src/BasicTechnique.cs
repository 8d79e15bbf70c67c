/*
 * Draws the ball with a shader that distorts a captured scene texture using a bump map. The ball
 * is drawn only when IsDraw is set, and it samples whatever Scene holds at that moment.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Refraction
{
    public class BasicTechnique : Actor
    {
        private Texture2D _displacementMap;
        /// <summary>
        /// Sized to the viewport at load time, so a later viewport change does not resize it.
        /// </summary>
        public RenderTarget2D Scene { get; set; }
        public bool IsDraw = false;

        public BasicTechnique(Game game, Vector3 position) : base(game, position) { }

        protected override void LoadContent()
        {
            _effect = base.Game.Content.Load<Effect>("Shaders/BasicRefractionTechnique");
            _model = base.Game.Content.Load<Model>("Models/ball");

            _displacementMap = base.Game.Content.Load<Texture2D>("Textures/bumpMap");
            _effect.Parameters["DisplacementMap"].SetValue(_displacementMap);

            Scene = new RenderTarget2D(base.GraphicsDevice, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height, false,
                                    SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // These values are pushed before base.Update applies this frame's key changes, so the
            // shader gets the new RefractionScale one frame later.
            _effect.Parameters["RefractionScale"].SetValue(RefractionScale);
            _effect.Parameters["View"].SetValue(Camera.view);
            _effect.Parameters["Projection"].SetValue(Camera.projection);
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if(IsDraw == true)
            {
                // Scale is applied before translation, so the ball is enlarged five times about
                // its own origin and then moved to Position.
                Matrix world = Matrix.CreateScale(5)
                            * Matrix.CreateTranslation(Position);

                _effect.Parameters["SceneTexture"].SetValue(Scene);

                DrawModel(world);
            }
            
            base.Draw(gameTime);
        }
    }
}
