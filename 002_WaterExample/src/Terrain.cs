/*
 * Builds a static, lit terrain mesh from the red channel of a height-map texture and draws it with
 * an effect that blends a base texture with three more textures through a weight map. The
 * constructor does all the geometry work once: it reads heights into a grid and lays out one
 * vertex per texel. It then joins neighbours into two triangles per cell, sums face normals into
 * each vertex and uploads the arrays to write-only GPU buffers. Draw binds those buffers and
 * passes matrices, textures, light and camera values to the effect each frame. GetHeightAtPosition
 * samples the same height grid for callers that need ground height and slope.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WaterExample
{
    public class Terrain
    {
        /// <summary>
        /// CPU copy of the mesh; SetData runs only in the constructor, so editing this array later
        /// does not change what is drawn.
        /// </summary>
        private VertexPositionNormalTexture[] _vertices;
        private readonly VertexBuffer _vertexBuffer;
        private int[] _indices;
        private readonly IndexBuffer _indexBuffer;
        private float[,] _heights;

        /// <summary>
        /// How far below the height map's values the mesh lies; GetHeightAtPosition lowers its
        /// result by the same amount.
        /// </summary>
        private const float MeshDepth = 200;

        private readonly float _height;
        private readonly float _cellSize;
        private readonly float _textureTiling;
        private readonly int _width;
        private readonly int _length;
        private readonly int _nVertices;
        private readonly int _nIndices;

        private readonly Effect _effect;

        private readonly Game _game;
        private readonly Texture2D _baseTexture;
        private readonly Texture2D _heightMap;
        private Texture2D _rTexture;
        private Texture2D _bTexture;
        private Texture2D _gTexture;
        private Texture2D _weightMap;

        /// <summary>
        /// These textures can be replaced after construction; Draw reads the fields on every call,
        /// so a swap shows on the next frame.
        /// </summary>
        public Texture2D RTexture
        {
            get { return _rTexture; }
            set { _rTexture = value; }
        }

        public Texture2D BTexture
        {
            get { return _bTexture; }
            set { _bTexture = value; }
        }

        public Texture2D GTexture
        {
            get { return _gTexture; }
            set { _gTexture = value; }
        }

        public Texture2D WeightMap
        {
            get { return _weightMap; }
            set { _weightMap = value; }
        }

        /// <summary>
        /// Used only by the effect in Draw; it does not move the height grid that
        /// GetHeightAtPosition samples.
        /// </summary>
        public Matrix World = Matrix.Identity;

        public Terrain(float cellSize, float height, float textureTiling, Game game)
        {
            _baseTexture = game.Content.Load<Texture2D>("Textures/grass");
            _heightMap = game.Content.Load<Texture2D>("Textures/terrain");
            _weightMap = game.Content.Load<Texture2D>("Textures/weightMap");
            _rTexture = game.Content.Load<Texture2D>("Textures/sand");
            _gTexture = game.Content.Load<Texture2D>("Textures/rock");
            _bTexture = game.Content.Load<Texture2D>("Textures/snow");

            _textureTiling = textureTiling;
            _width = _heightMap.Width;
            _length = _heightMap.Height;
            _cellSize = cellSize;
            _height = height;
            _game = game;

            _effect = game.Content.Load<Effect>("Shaders/TerrainEffect");

            _nVertices = _width * _length;
            // Two triangles of three indices per grid cell: a 257×257 map gives 256×256×6 = 393216
            // indices.
            _nIndices = (_width - 1) * (_length - 1) * 6;

            _vertexBuffer = new VertexBuffer(game.GraphicsDevice, typeof (VertexPositionNormalTexture), _nVertices, BufferUsage.WriteOnly);
            // 32-bit indices are needed once there are more than 65536 vertices, as with 257×257 =
            // 66049.
            _indexBuffer = new IndexBuffer(game.GraphicsDevice, IndexElementSize.ThirtyTwoBits, _nIndices, BufferUsage.WriteOnly);
            // Order matters: vertices need _heights, normals need both vertices and indices, and
            // everything must be complete before SetData uploads it.
            GetHeights();
            CreateVertices();
            CreateIndices();
            GenerateNormals();

            _vertexBuffer.SetData(_vertices);
            _indexBuffer.SetData(_indices);
        }

        public float GetHeightAtPosition(float x, float z, out float steepness)
        {
            // Clamp to the terrain's half-extent around the origin, then shift and divide so x and
            // z become grid coordinates from 0 to _width and 0 to _length; with _width 257 and
            // _cellSize 0.5, x = 0 becomes 64.25 and then 128.5.
            x = MathHelper.Clamp(x, -_width/2f*_cellSize, _width/2f*_cellSize);
            z = MathHelper.Clamp(z, -_length / 2f * _cellSize, _length / 2f * _cellSize);
            x += _width/2f*_cellSize;
            z += _length/2f*_cellSize;
            x /= _cellSize;
            z /= _cellSize;

            // Math.Min and the x1/z1 checks keep indices inside the grid at the far edge, where
            // both corners collapse onto the last row or column.
            var x0 = Math.Min((int)x, _width - 1);
            var z0 = Math.Min((int)z, _length - 1);

            var x1 = x0 + 1 == _width ? x0 : x0 + 1;
            var z1 = z0 + 1 == _length ? z0 : z0 + 1;

            var h00 = _heights[x0, z0];
            var h11 = _heights[x1, z1];
            // Slope is measured along the cell diagonal from (x0,z0) to (x1,z1), whose length is
            // _cellSize·√2; a rise of 0.5 over 0.5·√2 ≈ 0.707 gives atan(0.707) ≈ 0.615 radians.
            steepness = (float)Math.Atan(Math.Abs(h00 - h11)/(_cellSize*Math.Sqrt(2)));

            // The blend weight is the average of the two fractional offsets, so height is
            // interpolated along that same diagonal only; at offsets (0.5, 0.5) h is 0.5, halfway
            // between h00 and h11. It is lowered by MeshDepth, as CreateVertices lowers the mesh.
            var h = (x - x0 + (z - z0))/2f;
            return MathHelper.Lerp(h00, h11, h) - MeshDepth;
        }

        private void GetHeights()
        {
            var colors = new Color[_width * _length];
            _heightMap.GetData(colors);
            _heights = new float[_width, _length];
            for (var z = 0; z < _length; z++)
                for (var x = 0; x < _width; x++)
                {
                    // Only the red channel is read, and texels are stored row by row, hence index
                    // z*_width + x; R = 255 maps to the full _height, so with _height 50, R = 102
                    // gives 20.
                    var height = colors[z * _width + x].R;
                    var h = height/255f;
                    _heights[x, z] = h*_height;
                }
        }

        private void CreateVertices()
        {
            _vertices = new VertexPositionNormalTexture[_nVertices];
            // The offset centres the grid on the origin in X and Z and lowers it by MeshDepth in
            // Y.
            var offset = new Vector3(_width / 2f * _cellSize, MeshDepth, _length / 2f * _cellSize);
            offset = -offset;
            for (var z = 0; z < _length; z++)
            {
                for (var x = 0; x < _width; x++)
                {
                    var pos = new Vector3(x * _cellSize, _heights[x,z], z * _cellSize);
                    pos += offset;
                    // Texture coordinates run from 0 up to (n-1)/n, so they stop just short of 1.
                    var texCoord = new Vector2((float) x/_width, (float) z/_length);
                    // Normals start at zero so GenerateNormals can sum face normals
                    // into them.
                    _vertices[z*_width + x] = new VertexPositionNormalTexture(pos, Vector3.Zero, texCoord);
                }
            }
        }

        private void CreateIndices()
        {
            _indices = new int[_nIndices];
            var index = 0;
            for (var z = 0; z < _width - 1; z++)
            {
                for (var x = 0; x < _length - 1; x++)
                {
                    // Each cell emits two triangles that share lowerLeft and topRight; topLeft
                    // sits _width entries further on in the vertex array, one full grid row away.
                    var lowerLeft = x*_width + z;
                    var lowerRight = lowerLeft + 1;
                    var topLeft = lowerLeft + _width;
                    var topRight = topLeft + 1;

                    _indices[index++] = lowerLeft;
                    _indices[index++] = lowerRight;
                    _indices[index++] = topRight;

                    _indices[index++] = lowerLeft;
                    _indices[index++] = topRight;
                    _indices[index++] = topLeft;
                }
            }
        }

        private void GenerateNormals()
        {
            //normals
            for (var i = 0; i < _nIndices; i += 3)
            {
                var a = _vertices[_indices[i]].Position;
                var b = _vertices[_indices[i + 1]].Position;
                var c = _vertices[_indices[i + 2]].Position;
                // The face normal comes from the cross product of two edges, and the edge order
                // sets which side it faces. Each unit face normal is added to all three corners,
                // so a vertex collects the sum over every triangle touching it.
                var tri = Vector3.Cross(a - c, a - b);
                tri.Normalize();
                _vertices[_indices[i]].Normal += tri;
                _vertices[_indices[i + 1]].Normal += tri;
                _vertices[_indices[i + 2]].Normal += tri;
            }
            //normalize
            for (var i = 0; i < _nVertices; i++)
                _vertices[i].Normal.Normalize();
        }

        public void Draw(Matrix view, Matrix projection)
        {
            // Device states are set here rather than assumed, because Draw cannot know what the
            // previous draw left on the shared GraphicsDevice.
            _game.GraphicsDevice.BlendState = BlendState.Opaque;
            _game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            _game.GraphicsDevice.SetVertexBuffer(_vertexBuffer);
            _game.GraphicsDevice.Indices = _indexBuffer;

            _effect.Parameters["World"].SetValue(World);
            _effect.Parameters["View"].SetValue(view);
            _effect.Parameters["Projection"].SetValue(projection);
            _effect.Parameters["BaseTexture"].SetValue(_baseTexture);
            _effect.Parameters["TextureTiling"].SetValue(_textureTiling);
            _effect.Parameters["RTexture"].SetValue(_rTexture);
            _effect.Parameters["GTexture"].SetValue(_gTexture);
            _effect.Parameters["BTexture"].SetValue(_bTexture);
            _effect.Parameters["WeightMap"].SetValue(_weightMap);
            // Light values come from static members of Game1 and the eye position from the static
            // Camera, so those must hold current values before Draw runs.
            _effect.Parameters["LightDirection"].SetValue(Game1.LightDirection);
            _effect.Parameters["LightColor"].SetValue(Game1.LightColor);
            _effect.Parameters["CameraPosition"].SetValue(Camera.Position);
            _effect.Techniques[0].Passes[0].Apply();

            // I am only drawing one set of verticies
            //hence baseVertex and minVertexIndex are zero
            foreach (var pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // The primitive count is in triangles, not indices: _nIndices / 3.
                _game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, _nVertices, 0, _nIndices/3);
            }

            // Unbinding leaves the device without this terrain's buffers for whatever draws next.
            _game.GraphicsDevice.SetVertexBuffer(null);
            _game.GraphicsDevice.Indices = null;
        }
    }
}
