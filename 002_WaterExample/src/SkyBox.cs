/*
 * Draws a cube-mapped sky model that is re-centred on the camera every frame, so the viewer never
 * reaches its walls. The constructor takes the asset names, and LoadContent loads them. Draw
 * builds the world matrix from the public position, rotation and scale fields. It then fills the
 * shader parameters from the static Camera and puts the shader on every mesh part before drawing.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WaterExample
{
    public class SkyBox : DrawableGameComponent
    {
        /// <summary>
        /// MyPosition is an offset from the camera, not a world position; the default (0,-100,0)
        /// keeps the box centre 100 units below the eye.
        /// </summary>
        public Vector3 MyPosition;
        public Quaternion MyRotation;
        public Vector3 MyScale;
        public TextureCube Environ;
        private Model _skyboxMesh;
        private Effect _shader;
        private readonly string _modelAsset;
        private readonly string _shaderAsset;
        private readonly string _textureAsset;

        public SkyBox(Game game, string modelAsset, string shaderAsset, string textureAsset) : base(game)
        {
            _modelAsset = modelAsset;
            _shaderAsset = shaderAsset;
            _textureAsset = textureAsset;

            MyPosition = new Vector3(0, -100, 0);
            MyRotation = new Quaternion(0, 0, 0, 1);
            MyScale = new Vector3(200f);
        }

        protected override void LoadContent()
        {
            _skyboxMesh = Game.Content.Load<Model>(_modelAsset);
            _shader = Game.Content.Load<Effect>(_shaderAsset);
            Environ = Game.Content.Load<TextureCube>(_textureAsset);
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.BlendState = BlendState.Opaque;

            // Scale, then rotate, then move to camera plus offset: with the camera at (10,5,0),
            // the default box is scaled by 200 and centred at (10,-95,0).
            var world = Matrix.CreateScale(MyScale)*Matrix.CreateFromQuaternion(MyRotation)*Matrix.CreateTranslation(Camera.Position + MyPosition);
            _shader.Parameters["World"].SetValue(world);
            _shader.Parameters["View"].SetValue(Camera.View);
            _shader.Parameters["Projection"].SetValue(Camera.Projection);
            _shader.Parameters["surfaceTexture"].SetValue(Environ);
            _shader.Parameters["EyePosition"].SetValue(Camera.Position);
            
            foreach (var mesh in _shader.CurrentTechnique.Passes.SelectMany(passes => _skyboxMesh.Meshes))
            {
                foreach (var part in mesh.MeshParts)
                {
                    // The shader is assigned on every draw, so each part renders with it rather
                    // than with the effect the model was loaded with.
                    part.Effect = _shader;
                }
                mesh.Draw();
            }
            base.Draw(gameTime);
        }
    }
}
