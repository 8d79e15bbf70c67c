/*
 * A textured ball actor: loading fetches the effect, ball model and metallic texture and binds the
 * texture once, each Update copies Camera's shared static view and projection into the effect, and
 * Draw builds a world matrix and hands it to the inherited DrawModel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Refraction
{
    public class CModel : Actor
    {
        
        public CModel(Game game, Vector3 position)
            :base(game, position)
        {
        }

        protected override void LoadContent()
        {
            _effect = base.Game.Content.Load<Effect>("Shaders/SimpleEffect");
            _model = Game.Content.Load<Model>("Models/ball");
            
            Texture2D texBall = Game.Content.Load<Texture2D>("Textures/metallic");
            _effect.Parameters["Texture"].SetValue(texBall);

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            _effect.Parameters["View"].SetValue(Camera.view);
            _effect.Parameters["Projection"].SetValue(Camera.projection);
            
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // In XNA's row-vector order this rotates -90 degrees about X first, then scales by 2,
            // then moves to Position.
            Matrix world = Matrix.CreateRotationX(MathHelper.ToRadians(-90)) * Matrix.CreateScale(2) * Matrix.CreateTranslation(Position);
            DrawModel(world);

            base.Draw(gameTime);
        }
    }
}
