/*
 * The water surface: a flat grid of Options.Width x Options.Height vertices, Options.CellSpacing
 * apart and centred on Options.WaterPosition, that Game1 draws itself after SetEffectParameter.
 * Two wave maps scroll over it by their velocities and give the normal that reflects CubeMap; held
 * keys change the wave height (numpad + and -) and the wave frequency (O and L).
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WaterExample
{
    /// <summary>
    /// Update runs from the game loop once the component is in Game.Components, but nothing here
    /// draws by itself: the caller must set Options before Initialize, then call SetEffectParameter
    /// and Draw in that order each frame.
    /// </summary>
    public class WaterC : GameComponent
    {
        #region Fields

        private VertexBuffer _vertexBuffer;
        private IndexBuffer _indexBuffer;
        private Effect _effect;
        /// <summary>
        /// Both counts are set in CreateGrid and reused by Draw to size the draw call.
        /// </summary>
        private int _nVertices, _nIndices;

        #endregion

        #region Properties

        /// <summary>
        /// Update changes fields through this property with +=, which compiles only for a reference
        /// type. So the wave scale and offsets change on the same object that the caller handed in.
        /// </summary>
        public WaterOptions Options { get; set; }
        public float WaveHeight { get; set; }
        public TextureCube CubeMap { get; set; }

        #endregion

        #region Constructor

        public WaterC(Game game) : base(game) { }

        #endregion

        #region Methods

        public override void Initialize()
        {
            // The effect and the two wave maps are set once here. Every other parameter is set
            // again by each SetEffectParameter call.
            _effect = Game.Content.Load<Effect>("Shaders/WaterEffect");
            _effect.Parameters["WaveMap0"].SetValue(Game.Content.Load<Texture2D>(Options.WaveMapAsset0));
            _effect.Parameters["WaveMap1"].SetValue(Game.Content.Load<Texture2D>(Options.WaveMapAsset1));
            CreateGrid();
            base.Initialize();
        }

        private void CreateGrid()
        {
            var width = Options.Width;
            var height = Options.Height;
            _nVertices = width * height;
            // With a 128 x 128 grid this gives 16384 vertices and 127 * 127 * 6 = 96774 indices.
            // Width and height must each be at least 2, or the texture coordinates below divide by
            // zero and no cell is built.
            _nIndices = (width - 1) * (height - 1) * 6;

            var vertices = new VertexPositionTexture[_nVertices];
            // Shifting back by half the grid's extent centres it. With width 3 and spacing 10 the
            // x values run -10, 0 and +10 about WaterPosition.X.
            var offset = Options.WaterPosition - new Vector3(width - 1, 0, height - 1) * Options.CellSpacing / 2f;
            for (var z = 0; z < height; z++)
                for (var x = 0; x < width; x++)
                    vertices[z * width + x] = new VertexPositionTexture(offset + new Vector3(x, 0, z) * Options.CellSpacing,
                        new Vector2((float)x / (width - 1), (float)z / (height - 1)));

            // Two triangles a cell, wound as Terrain's, so the surface faces up.
            var indices = new int[_nIndices];
            var index = 0;
            for (var z = 0; z < height - 1; z++)
                for (var x = 0; x < width - 1; x++)
                {
                    // With width 4, the cell at x 1, z 0 has lowerLeft 1 and topLeft 5, giving
                    // triangles (1,2,6) and (1,6,5).
                    var lowerLeft = z * width + x;
                    var topLeft = lowerLeft + width;
                    indices[index++] = lowerLeft;
                    indices[index++] = lowerLeft + 1;
                    indices[index++] = topLeft + 1;
                    indices[index++] = lowerLeft;
                    indices[index++] = topLeft + 1;
                    indices[index++] = topLeft;
                }

            _vertexBuffer = new VertexBuffer(Game.GraphicsDevice, typeof(VertexPositionTexture), _nVertices, BufferUsage.WriteOnly);
            _vertexBuffer.SetData(vertices);
            // Indices are 32-bit because a grid of 256 x 256 already has 65536 vertices, beyond
            // what 16-bit indices can address.
            _indexBuffer = new IndexBuffer(Game.GraphicsDevice, IndexElementSize.ThirtyTwoBits, _nIndices, BufferUsage.WriteOnly);
            _indexBuffer.SetData(indices);
        }

        public override void Update(GameTime gameTime)
        {
            // Held keys change the values every frame, as Actor's do in 001_Refraction.
            var keyboardState = Keyboard.GetState();
            // Each held frame adds 0.01 with no bound, so the rate of change follows the frame
            // rate and the height can go below zero.
            if (keyboardState.IsKeyDown(Keys.Add))
                WaveHeight += 0.01f;
            if (keyboardState.IsKeyDown(Keys.Subtract))
                WaveHeight -= 0.01f;
            if (keyboardState.IsKeyDown(Keys.O))
                Options.WaveMapScale += 0.01f;
            if (keyboardState.IsKeyDown(Keys.L))
                Options.WaveMapScale -= 0.01f;

            // The offsets advance by velocity times seconds, so the scrolling speed is independent
            // of frame rate; a velocity of 0.02 for half a second moves 0.01.
            var elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Options.WaveMapOffset0 += Options.WaveMapVelocity0 * elapsed;
            Options.WaveMapOffset1 += Options.WaveMapVelocity1 * elapsed;
            base.Update(gameTime);
        }

        /// <summary>
        /// Reads the static Camera, so Camera must have updated this frame before this call for the
        /// water to match the view.
        /// </summary>
        public void SetEffectParameter()
        {
            _effect.Parameters["View"].SetValue(Camera.View);
            _effect.Parameters["Projection"].SetValue(Camera.Projection);
            _effect.Parameters["CameraPosition"].SetValue(Camera.Position);
            _effect.Parameters["WaterColor"].SetValue(Options.WaterColor);
            _effect.Parameters["WaveMapOffset0"].SetValue(Options.WaveMapOffset0);
            _effect.Parameters["WaveMapOffset1"].SetValue(Options.WaveMapOffset1);
            _effect.Parameters["WaveMapScale"].SetValue(Options.WaveMapScale);
            _effect.Parameters["WaveHeight"].SetValue(WaveHeight);
            _effect.Parameters["CubeMap"].SetValue(CubeMap);
        }

        public void Draw()
        {
            Game.GraphicsDevice.BlendState = BlendState.Opaque;
            Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            Game.GraphicsDevice.SetVertexBuffer(_vertexBuffer);
            Game.GraphicsDevice.Indices = _indexBuffer;
            foreach (var pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // The grid is drawn as _nIndices / 3 triangles, 32258 for a 128 x 128 grid, once
                // per pass.
                Game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, _nVertices, 0, _nIndices / 3);
            }
            // Unbinding the buffers leaves no water geometry bound for whatever draws next.
            Game.GraphicsDevice.SetVertexBuffer(null);
            Game.GraphicsDevice.Indices = null;
        }

        #endregion
    }
}
