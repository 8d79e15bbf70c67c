/*
 * Draws a rectangle as two triangles from four vertices whose texture coordinates are fixed at
 * load time and whose x and y are rewritten on each Render call. It applies no effect of its own,
 * so the caller must apply an effect pass before calling Render.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Refraction
{
    public class QuadRenderComponent : DrawableGameComponent
    {
        VertexPositionTexture[] verts;
        short[] ib;

        public QuadRenderComponent(Game game) : base(game) { }

        protected override void LoadContent()
        {
            // The vertex positions here are placeholders, and Render overwrites them. Each vertex
            // keeps its UV: 0 (1,1), 1 (0,1), 2 (0,0), 3 (1,0).
            this.verts = new VertexPositionTexture[4];
            this.verts[0] = new VertexPositionTexture(
                new Vector3(0, 0, 0), new Vector2(1, 1));
            this.verts[1] = new VertexPositionTexture(
                new Vector3(0, 0, 0), new Vector2(0, 1));
            this.verts[2] = new VertexPositionTexture(
                new Vector3(0, 0, 0), new Vector2(0, 0));
            this.verts[3] = new VertexPositionTexture(
                new Vector3(0, 0, 0), new Vector2(1, 0));
            // The triangles are 0-1-2 and 2-3-0 and share the diagonal from vertex 0 to vertex 2.
            this.ib = new short[6] { 0, 1, 2, 2, 3, 0 };
        }

        /// <summary>
        /// Render must run after LoadContent has created verts. v1 and v2 are opposite corners. For
        /// example, with v1 = (-1,-1) and v2 = (1,1), point (-1,1) gets UV (0,0) and point (1,-1)
        /// gets UV (1,1), so the texture is upright if the positions are read as clip space.
        /// </summary>
        public void Render(Vector2 v1, Vector2 v2)
        {
            IGraphicsDeviceService gdService =
                (IGraphicsDeviceService)base.Game.Services.GetService(
                typeof(IGraphicsDeviceService));

            GraphicsDevice device = gdService.GraphicsDevice;
            // This leaves the device in opaque blending after the call returns.
            device.BlendState = BlendState.Opaque;
            verts[0].Position.X = v2.X;
            verts[0].Position.Y = v1.Y;

            verts[1].Position.X = v1.X;
            verts[1].Position.Y = v1.Y;

            verts[2].Position.X = v1.X;
            verts[2].Position.Y = v2.Y;

            verts[3].Position.X = v2.X;
            verts[3].Position.Y = v2.Y;

            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, verts, 0, 4, ib, 0, 2);
        }

    }
}
