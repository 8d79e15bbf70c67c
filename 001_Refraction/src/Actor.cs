/*
 * Shared base for the demo's balls: it holds the position, the model and effect that subclasses
 * load, and two static refraction settings that every instance's Update changes from the keyboard.
 * Subclasses load _effect and _model in LoadContent, push shader parameters in Update, then call
 * DrawModel to draw each mesh part.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Refraction
{
    public abstract class Actor : DrawableGameComponent
    {

        protected Game _game;
        protected Effect _effect;
        protected Model _model;

        public Vector3 Position;
        /// <summary>
        /// Static, so all actors share one value, and each actor's Update changes it; a held key
        /// moves it once per updating actor each frame.
        /// </summary>
        public static float IOR = 1.33f;

        public static float RefractionScale = 0.1f;



        public Actor(Game game, Vector3 position) : base(game)
        {
            this.Position = position;
            _game = game;
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState keyboardState = Keyboard.GetState();

            // Keys are checked as held, not as new presses, so the values keep changing every
            // frame while a key stays down.
            if (keyboardState.IsKeyDown(Keys.Add))
            {
                IOR += 0.01f;// change value from 0.01 to 0.1 if you wanna quicker refraction
                RefractionScale += 0.001f; // change value from 0.001 to 0.01 if you wanna quicker refraction
            }
            if (keyboardState.IsKeyDown(Keys.Subtract))
            {
                IOR -= 0.01f;
                RefractionScale -= 0.001f;
            }
            // Clamping after both key checks keeps IOR in [1, 3] and RefractionScale in [0, 2];
            // for example, IOR 2.995 plus 0.01 gives 3.005, which is cut back to 3.
            IOR = MathHelper.Clamp(IOR, 1f, 3f);
            RefractionScale = MathHelper.Clamp(RefractionScale, 0f, 2f);

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        /// <summary>
        /// The effect passed in must expose a World parameter. Only the first pass of the first
        /// technique is applied before each part's indexed draw.
        /// </summary>
        protected void DrawModel(Matrix world, Effect effect)
        {
            foreach (ModelMesh mesh in this._model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    effect.Parameters["World"].SetValue(world);

                    _game.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
                    _game.GraphicsDevice.Indices = part.IndexBuffer;

                    effect.Techniques[0].Passes[0].Apply();

                    _game.GraphicsDevice.DrawIndexedPrimitives(
                        PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                }
            }
        }

        /// <summary>
        /// Same loop as the overload above, but it uses _effect, so _model and _effect must already
        /// be loaded.
        /// </summary>
        protected void DrawModel(Matrix world)
        {
            foreach (ModelMesh mesh in this._model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    _effect.Parameters["World"].SetValue(world);

                    _game.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
                    _game.GraphicsDevice.Indices = part.IndexBuffer;

                    _effect.Techniques[0].Passes[0].Apply();

                    _game.GraphicsDevice.DrawIndexedPrimitives(
                        PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                }
            }
        }
    }
}
