/*
 * Each test builds a fresh Game1 and runs one frame, then drives it through Play's held keys and
 * mouse drags and reads its private fields by name. Because Actor.IOR and Actor.RefractionScale
 * are static and outlive the game, Dispose puts them back to 1.33 and 0.1 so that no test sees
 * another test's changes. Tests run one at a time, because they share these statics and the static
 * Camera.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Refraction;
using Xunit;
using static Play;

public sealed class RefractionTests : IDisposable
{
    readonly Game1 _game = new Game1();

    public RefractionTests()
    {
        _game.RunOneFrame();
    }

    public void Dispose()
    {
        _game.Dispose();
        // Several tests change these statics, so they are reset here whether the test passed or
        // not.
        Actor.IOR = 1.33f;
        Actor.RefractionScale = 0.1f;
    }

    /// <summary>
    /// Single throws unless exactly one Camera component is registered.
    /// </summary>
    Camera TheCamera => _game.Components.OfType<Camera>().Single();

    [Fact]
    public void StartsWithTwoViewportsEachDrawingSnellsLaw()
    {
        PresentationParameters pp = _game.GraphicsDevice.PresentationParameters;
        Assert.Equal((1280, 860), (pp.BackBufferWidth, pp.BackBufferHeight));
        // The 1280-wide back buffer is split into two 640-wide halves, each 760 high, leaving 100
        // rows of the 860 below them.
        Assert.Equal(new Rectangle(0, 0, 640, 760), Field<Viewport>(_game, "_leftViewport").Bounds);
        Assert.Equal(new Rectangle(640, 0, 640, 760), Field<Viewport>(_game, "_rightViewport").Bounds);
        Assert.Equal(Keys.D3, Field<Keys>(_game, "_leftViewportMethod"));
        Assert.Equal(Keys.F3, Field<Keys>(_game, "_rightViewportMethod"));
        Assert.Equal("1.33", Actor.IOR.ToString("F"));
        Assert.Single(_game.Components.OfType<SkyBox>());
        Assert.True(Field<CModel>(_game, "_cModel").Visible);
        Assert.True(Field<SnellsLaw>(_game, "_snellsLaw").Visible);
    }

    [Fact]
    public void NumberKeysChooseTheLeftMethodAndFunctionKeysTheRight()
    {
        Hold(_game, 1, Keys.D1);
        Assert.Equal(Keys.D1, Field<Keys>(_game, "_leftViewportMethod"));
        Assert.Equal(Field<RenderTarget2D>(_game, "_renderTargetSceneLeft"), Field<BasicTechnique>(_game, "_basicRefraction").Scene);
        Hold(_game, 1, Keys.F2);
        Assert.Equal(Keys.F2, Field<Keys>(_game, "_rightViewportMethod"));
        RefractionMask mask = Field<RefractionMask>(_game, "_refractionMask");
        Assert.Equal(Field<RenderTarget2D>(_game, "_renderTargetSceneRight"), mask.Scene);
        Assert.Equal(Field<RenderTarget2D>(_game, "_renderTargetRefractionMask"), mask.AlphaMask);
        foreach (Keys key in new[] { Keys.D2, Keys.F1, Keys.D3, Keys.F3 })
        {
            Hold(_game, 1, key);
            // In Keys the function keys have higher values than the digit keys, so this comparison
            // picks the right or the left field.
            Assert.Equal(key, Field<Keys>(_game, key >= Keys.F1 ? "_rightViewportMethod" : "_leftViewportMethod"));
        }
    }

    [Fact]
    public void NumpadPlusAndMinusChangeIorAndRefractionScale()
    {
        Hold(_game, 1, Keys.Add);
        Assert.True(Actor.IOR > 1.33f && Actor.RefractionScale > 0.1f);
        Actor.IOR = 1.33f;
        Actor.RefractionScale = 0.1f;
        Hold(_game, 1, Keys.Subtract);
        Assert.True(Actor.IOR < 1.33f && Actor.RefractionScale < 0.1f);
    }

    [Fact]
    public void IorStaysWithinOneAndThreeAndRefractionScaleWithinZeroAndTwo()
    {
        // Starting just below the limits, two held frames would pass them; exact equality with 3
        // and 2 shows that the values are clamped.
        Actor.IOR = 2.995f;
        Actor.RefractionScale = 1.9995f;
        Hold(_game, 2, Keys.Add);
        Assert.Equal((3f, 2f), (Actor.IOR, Actor.RefractionScale));
        Actor.IOR = 1.005f;
        Actor.RefractionScale = 0.0005f;
        Hold(_game, 2, Keys.Subtract);
        Assert.Equal((1f, 0f), (Actor.IOR, Actor.RefractionScale));
    }

    [Fact]
    public void VHidesAndShowsTheMetallicBallOncePerPress()
    {
        CModel ball = Field<CModel>(_game, "_cModel");
        // The key is held for three frames yet the ball's visibility toggles once, so the toggle
        // fires on the press and not on every frame.
        Hold(_game, 3, Keys.V);
        Assert.False(ball.Visible);
        Hold(_game, 3, Keys.V);
        Assert.True(ball.Visible);
    }

    [Fact]
    public void CSwitchesSnellsLawToTheRenderedCubeMapOncePerPress()
    {
        SnellsLaw snellsLaw = Field<SnellsLaw>(_game, "_snellsLaw");
        Assert.Null(snellsLaw.DynamicCube);
        Hold(_game, 3, Keys.C);
        Assert.Same(Field<TextureCube>(_game, "_textureCube"), snellsLaw.DynamicCube);
        Hold(_game, 3, Keys.C);
        Assert.Null(snellsLaw.DynamicCube);

        // Each face starts white where nothing is drawn: with the sky box hidden, its corners.
        _game.Components.OfType<SkyBox>().Single().Visible = false;
        _game.RunOneFrame();
        // The buffer assumes faces 512 texels square; GetData needs the array to match the face
        // size.
        var face = new Color[512 * 512];
        Field<TextureCube>(_game, "_textureCube").GetData(CubeMapFace.PositiveY, face);
        Assert.Equal(Color.White, face[0]);
    }

    [Fact]
    public void HSwitchesTheShaderToHlslRefractOncePerPress()
    {
        Effect effect = Field<Effect>(Field<SnellsLaw>(_game, "_snellsLaw"), "_effect");
        Assert.False(effect.Parameters["UseHLSLRefraction"].GetValueBoolean());
        Hold(_game, 3, Keys.H);
        Assert.True(effect.Parameters["UseHLSLRefraction"].GetValueBoolean());
        Hold(_game, 3, Keys.H);
        Assert.False(effect.Parameters["UseHLSLRefraction"].GetValueBoolean());
    }

    [Fact]
    public void WasdMoveTheCameraAndTheMouseTurnsIt()
    {
        // Each key must move the camera with a positive component along its direction, for example
        // W along -X.
        foreach (var (key, way) in new[] { (Keys.W, -Vector3.UnitX), (Keys.S, Vector3.UnitX), (Keys.D, -Vector3.UnitZ), (Keys.A, Vector3.UnitZ) })
        {
            Vector3 before = Camera.position;
            Hold(_game, 2, key);
            Assert.True(Vector3.Dot(Camera.position - before, way) > 0, key.ToString());
        }

        var camera = (TargetCamera)TheCamera;
        Assert.Equal(Vector3.Up, camera.Up, new Vector3Tolerance());
        Vector3 lookAt = camera.LookAt;
        DragRight(_game, 100);
        // A dot product below 0.999 means the view turned by more than about 2.6 degrees.
        Assert.True(Vector3.Dot(Vector3.Normalize(lookAt), camera.LookAt) < 0.999f);
    }

    [Fact]
    public void EscapeQuits()
    {
        bool exiting = false;
        _game.Exiting += (sender, args) => exiting = true;
        Hold(_game, 1, Keys.Escape);
        Assert.True(exiting);
    }

    [Fact]
    public void TheMetallicBallIsDrawnFirstOnlyWhenItIsFartherThanTheScene()
    {
        CModel ball = Field<CModel>(_game, "_cModel");
        Assert.Equal(5, ball.DrawOrder);
        // With the camera at -10 on X the ball counts as farther than the scene, so its DrawOrder
        // drops from 5 to 1.
        Camera.SetPosition(new Vector3(-10, 0, 0));
        _game.RunOneFrame();
        Assert.Equal(1, ball.DrawOrder);
    }

    [Fact]
    public void AVolumeIsInViewBeforeTheCameraAndNotBehindIt()
    {
        Assert.True(TheCamera.IsBoundingVolumeInView(new BoundingSphere(Vector3.Zero, 1)));
        Assert.False(TheCamera.IsBoundingVolumeInView(new BoundingBox(new Vector3(20, -1, -1), new Vector3(22, 1, 1))));
    }

    [Fact]
    public void ChaseCameraFollowsAMovedTarget()
    {
        // The camera starts offset (0,2,10) from a target at the origin; 100 updates give it time
        // to settle behind the target after the move.
        var chase = new ChaseCamera(new Vector3(0, 2, 10), Vector3.Zero, Vector3.Zero, _game);
        chase.Move(new Vector3(50, 0, 0), Vector3.Zero);
        for (int i = 0; i < 100; i++)
            chase.Update(new GameTime());
        Assert.Equal(new Vector3(50, 0, 0), chase.Target);
        Assert.Equal(new Vector3(50, 2, 10), chase.Position, new Vector3Tolerance());
        Vector3 target = Vector3.Transform(chase.Target, Camera.view);
        // In view space the target lies on the negative Z axis, straight ahead of the camera.
        Assert.True(Math.Abs(target.X) < 1e-3f && Math.Abs(target.Y) < 1e-3f && target.Z < 0);
    }
}

class Vector3Tolerance : System.Collections.Generic.IEqualityComparer<Vector3>
{
    public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 1e-3f;
    /// <summary>
    /// Every vector hashes alike, so Equals alone decides. A tolerance cannot give equal hashes to
    /// nearby vectors in any other way.
    /// </summary>
    public int GetHashCode(Vector3 v) => 0;
}
