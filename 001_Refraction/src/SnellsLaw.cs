/*
 * Draws the ball with a shader that refracts a cube map by the shared IOR. H switches the shader's
 * UseHLSLRefraction flag, and a cube map assigned to DynamicCube replaces the loaded one at draw
 * time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Refraction
{
    public class SnellsLaw : Actor
    {
        private TextureCube _cubeMap;
        public TextureCube DynamicCube;
        /// <summary>
        /// The previous frame's keys, kept so that H toggles once per press rather than once per
        /// frame.
        /// </summary>
        private KeyboardState _lastKeyboardState;
        private bool _isHLSLRefraction = false;

        public SnellsLaw(Game game, Vector3 position) : base(game, position) { }

        protected override void LoadContent()
        {
            _effect = base.Game.Content.Load<Effect>("Shaders/SnellsLawEffect");
            _model = base.Game.Content.Load<Model>("Models/ball");
            _cubeMap = base.Game.Content.Load<TextureCube>("Textures/cubeMap");
            _effect.Parameters["CubeMap"].SetValue(_cubeMap);

            // Seeding the previous state at load means an H held during loading does not count as
            // a press.
            _lastKeyboardState = Keyboard.GetState();

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState keyboardState = Keyboard.GetState();

            // The toggle fires only on the frame where H goes from up to down.
            if (keyboardState.IsKeyDown(Keys.H) && _lastKeyboardState.IsKeyUp(Keys.H))
                _isHLSLRefraction = !_isHLSLRefraction;

            _lastKeyboardState = keyboardState;

            // IOR is sent before base.Update changes it, so a key change reaches the shader on the
            // next frame.
            _effect.Parameters["IOR"].SetValue(IOR);
            _effect.Parameters["View"].SetValue(Camera.view);
            _effect.Parameters["Projection"].SetValue(Camera.projection);
            _effect.Parameters["CameraPosition"].SetValue(Camera.position);
            _effect.Parameters["UseHLSLRefraction"].SetValue(_isHLSLRefraction);

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {

            // The cube map is chosen again each frame, so assigning DynamicCube later, or setting
            // it back to null, takes effect on the next draw.
            if (DynamicCube == null)
                _effect.Parameters["CubeMap"].SetValue(_cubeMap);
            else
                _effect.Parameters["CubeMap"].SetValue(DynamicCube);

            Matrix world = Matrix.CreateScale(5)
                        * Matrix.CreateTranslation(Position);

            DrawModel(world);
        }
    }
}
