/*
 * These xUnit tests run a real Game1 a frame at a time and read its private objects through Play's
 * Field helper, which takes a field name as a string. They press keys with Hold and drag the mouse
 * with DragRight, then compare the water, camera and terrain state against the effect parameters
 * or against known numbers. The last test swaps in a content manager so that the terrain loads a
 * small height map built in code.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WaterExample;
using Xunit;
using static Play;

public sealed class WaterExampleTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so every test gets its own game,
    /// which Dispose releases afterwards.
    /// </summary>
    readonly Game1 _game = new Game1();

    public void Dispose() => _game.Dispose();

    /// <summary>
    /// The field name must match Game1's private field, and it is looked up again on every access.
    /// </summary>
    WaterC Water => Field<WaterC>(_game, "_waterC");

    [Fact]
    public void StartsWithTerrainAndWaterReflectingTheRenderedCubeMap()
    {
        // Fields read below are only checked after this first frame has run.
        _game.RunOneFrame();
        PresentationParameters pp = _game.GraphicsDevice.PresentationParameters;
        Assert.Equal((1280, 860), (pp.BackBufferWidth, pp.BackBufferHeight));
        Assert.NotNull(Field<Terrain>(_game, "_terrain"));
        Assert.Same(Field<TextureCube>(_game, "_textureCube"), Water.CubeMap);
        Assert.Same(Water.CubeMap, Field<Effect>(Water, "_effect").Parameters["CubeMap"].GetValueTextureCube());
        // Formatting with "F" gives two decimals, so the floats are compared as fixed strings
        // instead of by exact equality.
        Assert.Equal(("0.00", "2.00"), (Water.WaveHeight.ToString("F"), Water.Options.WaveMapScale.ToString("F")));

        // Each face starts white where nothing is drawn: with the sky box hidden, the sky above.
        _game.Components.OfType<SkyBox>().Single().Visible = false;
        // This second frame renders the cube map again with the sky box hidden.
        _game.RunOneFrame();
        // The array must hold one whole 512 by 512 face for GetData to fill it.
        var face = new Color[512 * 512];
        Water.CubeMap.GetData(CubeMapFace.PositiveY, face);
        Assert.Equal(Color.White, face[0]);
    }

    [Fact]
    public void NumpadPlusMinusChangeTheWaveHeightAndOLTheFrequency()
    {
        _game.RunOneFrame();
        Hold(_game, 1, Keys.Add);
        Assert.True(Water.WaveHeight > 0);
        // Resetting to zero makes the Subtract check start from a known value rather than from the
        // raised one.
        Water.WaveHeight = 0;
        Hold(_game, 1, Keys.Subtract);
        Assert.True(Water.WaveHeight < 0);
        Hold(_game, 1, Keys.O);
        Assert.True(Water.Options.WaveMapScale > 2);
        Water.Options.WaveMapScale = 2;
        Hold(_game, 1, Keys.L);
        Assert.True(Water.Options.WaveMapScale < 2);
        // The property and the shader's WaveHeight parameter must stay equal after the key
        // handling.
        Assert.Equal(Water.WaveHeight, Field<Effect>(Water, "_effect").Parameters["WaveHeight"].GetValueSingle());
    }

    [Fact]
    public void TheWaveMapsScrollByTheirVelocityTimesTheElapsedTime()
    {
        _game.RunOneFrame();
        WaterOptions options = Water.Options;
        Assert.NotEqual(Vector2.Zero, options.WaveMapOffset0);
        Assert.Equal(options.WaveMapOffset1, Field<Effect>(Water, "_effect").Parameters["WaveMapOffset1"].GetValueVector2());
        Vector2 offset0 = options.WaveMapOffset0, offset1 = options.WaveMapOffset1;
        // Two seconds elapse, so each offset should move by twice its velocity.
        Water.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(2)));
        Assert.Equal(offset0 + options.WaveMapVelocity0 * 2, options.WaveMapOffset0);
        Assert.Equal(offset1 + options.WaveMapVelocity1 * 2, options.WaveMapOffset1);
    }

    [Fact]
    public void WasdMoveTheCameraTheCubeMapFollowsAndTheMouseTurnsIt()
    {
        _game.RunOneFrame();
        Vector3 start = Camera.Position;
        Hold(_game, 2, Keys.W, Keys.A);
        Assert.NotEqual(start, Camera.Position);
        Matrix[] cubeMap = Field<Matrix[]>(_game, "_cubeMapMatrices");
        // Face 0 of the cube map looks along +X from the moved camera with Y up.
        Assert.Equal(Matrix.CreateLookAt(Camera.Position, Camera.Position + Vector3.UnitX, Vector3.Up), cubeMap[0]);

        var camera = _game.Components.OfType<TargetCamera>().Single();
        Assert.True(camera.Up.Y > 0);
        Vector3 lookAt = camera.LookAt;
        DragRight(_game, 100);
        // A dot product under 0.999 shows that the look direction turned after the drag.
        Assert.True(Vector3.Dot(Vector3.Normalize(lookAt), camera.LookAt) < 0.999f);
    }

    [Fact]
    public void EscapeQuits()
    {
        bool exiting = false;
        // The handler is attached before any frame runs, so an exit during Hold is recorded.
        _game.Exiting += (sender, args) => exiting = true;
        _game.RunOneFrame();
        Hold(_game, 1, Keys.Escape);
        Assert.True(exiting);
    }

    [Fact]
    public void AVolumeIsInViewBeforeTheCameraAndNotBehindIt()
    {
        _game.RunOneFrame();
        Camera camera = _game.Components.OfType<Camera>().Single();
        Assert.True(camera.IsBoundingVolumeInView(new BoundingSphere(Vector3.Zero, 1)));
        // This box is centred at (201, 301, 0).
        Assert.False(camera.IsBoundingVolumeInView(new BoundingBox(new Vector3(200, 300, -1), new Vector3(202, 302, 1))));
    }

    [Fact]
    public void TerrainHeightComesFromTheHeightMapAlongTheCellDiagonalAndIsClampedOutside()
    {
        // Content is replaced before the first frame, so the terrain loads the map below.
        _game.Content = new HeightMapContent(_game.Services);
        _game.RunOneFrame();
        Terrain terrain = Field<Terrain>(_game, "_terrain");
        // A 4 x 4 map, cells 4 apart, heights up to 500: texel (2,2) lies at the origin.
        // The mesh is drawn 200 lower than the map's heights, and so is the height returned.
        Assert.Equal(300f, terrain.GetHeightAtPosition(0, 0, out float steepness));
        // The rise is 300 over the cell diagonal 4√2 ≈ 5.657, so the expected value is atan(53.03)
        // ≈ 1.552 rad.
        Assert.Equal(Math.Atan(300 / (4 * Math.Sqrt(2))), steepness, 5);
        // (2,2) is halfway along the diagonal from texel (2,2) at 300 to texel (3,3) at 200 − 200
        // = 0, which gives 150.
        Assert.Equal(150f, terrain.GetHeightAtPosition(2, 2, out _), 3);
        // The position clamps to texel (0,0): 51/255 × 500 − 200 = −100.
        Assert.Equal(-100f, terrain.GetHeightAtPosition(-1000, -1000, out _), 3);
        // The position clamps to texel (3,3), whose height is 0, and the slope there is flat.
        Assert.Equal(0f, terrain.GetHeightAtPosition(1000, 1000, out steepness), 3);
        Assert.Equal(0f, steepness);
    }

    /// <summary>The game's content with a height map made here in place of the blank one.</summary>
    class HeightMapContent : ContentManager
    {
        public HeightMapContent(IServiceProvider services) : base(services, "Content") { }

        public override T Load<T>(string assetName)
        {
            // Every other asset loads from disk as usual.
            if (assetName != "Textures/terrain")
                return base.Load<T>(assetName);
            var device = ((IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            var heightMap = new Texture2D(device, 4, 4);
            var texels = new Color[16];
            // With the red channel scaled to 500, 51 gives 100, 255 gives 500 and 102 gives 200,
            // while the other texels stay 0.
            texels[0] = new Color(51, 0, 0);
            texels[2 * 4 + 2] = new Color(255, 0, 0);
            texels[3 * 4 + 3] = new Color(102, 0, 0);
            heightMap.SetData(texels);
            // The cast goes through object because T is a generic type parameter.
            return (T)(object)heightMap;
        }
    }
}
