/*
 * Runs a split-screen refraction demo: the constructor registers a target camera, skybox, metallic
 * sphere, three refraction techniques and a quad renderer as components, and LoadContent sizes the
 * render targets, viewports and cube map. Update reads the keyboard to toggle the dynamic cube map
 * (C) and sphere visibility (V), to pick a method per half (1-3 left, F1-F3 right), and to reorder
 * the sphere by its distance from the camera. Draw first renders the whole scene six times from
 * the origin into a cube texture, then once into each half's scene target plus the shared mask
 * target, then composes both halves with the chosen method and text. Camera's static view and
 * projection are overwritten for the cube faces, so they must be restored before the scene passes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;

namespace Refraction
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Game1 : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        Vector2 lastMouseLocation;

        /// <summary>
        /// Used only with corners (-1,-1) and (1,1), so the clear effect runs over every pixel of
        /// whatever targets are bound.
        /// </summary>
        QuadRenderComponent quadRenderer;

        CModel _cModel;
        BasicTechnique _basicRefraction;
        RefractionMask _refractionMask;
        SnellsLaw _snellsLaw;

        Effect clearRenderTargetEffect;
        /// <summary>
        /// Each half's scene is rendered to its own full-size target and later stretched into that
        /// half's viewport.
        /// </summary>
        RenderTarget2D _renderTargetSceneLeft;
        RenderTarget2D _renderTargetSceneRight;
        /// <summary>
        /// Both scene passes bind this as their second target, so it is shared between the halves.
        /// </summary>
        RenderTarget2D _renderTargetRefractionMask;
        RenderTarget2D _renderTargetCubeMapFace;
        /// <summary>
        /// Receives the raw render of one cube face, which is then copied mirrored into
        /// _renderTargetCubeMapFace before being read back.
        /// </summary>
        RenderTarget2D _renderTargetCubeMapFaceTemp;

        Viewport _defaultViewport;
        Viewport _leftViewport;
        Viewport _rightViewport;

        TextureCube _textureCube;
        /// <summary>
        /// Holds one 512x512 face (262,144 colors) so GetData and SetData sizes match the face
        /// targets and the cube texture.
        /// </summary>
        Color[] _faceData;

        /// <summary>
        /// Indexed in CubeMapFace order (PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ,
        /// NegativeZ), which the cast in Draw relies on.
        /// </summary>
        Matrix[] _cubeMapMatrices = new Matrix[6];
        Matrix _defaultView;
        Matrix _defaultProjection;
        Matrix _cubeMapProjection;

        /// <summary>
        /// The cube is captured every frame either way; this only decides whether SnellsLaw
        /// receives it or null.
        /// </summary>
        bool _isDynamicCubeMapping = false;

        SpriteFont font;
        KeyboardState _lastKeyboardState;

        /// <summary>
        /// Currently selected method key per half; both start on Snell's law (3 and F3).
        /// </summary>
        Keys _leftViewportMethod = Keys.D3;
        Keys _rightViewportMethod = Keys.F3;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 860;
            Content.RootDirectory = "Content";

            Camera camera = new TargetCamera(new Vector3(10, 0, 0), Vector3.Zero, this);
            Components.Add(camera);

            SkyBox skyBox = new SkyBox(this, "Models/skybox", "Shaders/skybox", "Textures/cubeMap");
            Components.Add(skyBox);

            // Lower DrawOrder draws earlier: the techniques sit at 2 to 4 and the sphere at 5, and
            // Update may move the sphere to 1.
            _cModel = new CModel(this, new Vector3(10, 0, 0));
            _cModel.DrawOrder = 5;
            Components.Add(_cModel);

            _basicRefraction = new BasicTechnique(this, Vector3.Zero);
            _basicRefraction.DrawOrder = 2;
            Components.Add(_basicRefraction);

            _refractionMask = new RefractionMask(this, Vector3.Zero);
            _refractionMask.DrawOrder = 4;
            Components.Add(_refractionMask);

            _snellsLaw = new SnellsLaw(this, Vector3.Zero);
            _snellsLaw.DrawOrder = 3;
            Components.Add(_snellsLaw);

            quadRenderer = new QuadRenderComponent(this);
            Components.Add(quadRenderer);
        }

        protected override void Initialize()
        {
            lastMouseLocation = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);

            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>("Text");

            // Scene and mask targets take the viewport size at load time and carry a depth-stencil
            // buffer so 3D passes into them depth-test.
            _renderTargetSceneLeft = new RenderTarget2D(
                    GraphicsDevice,
                    GraphicsDevice.Viewport.Width,
                    GraphicsDevice.Viewport.Height,
                    false,
                    SurfaceFormat.Color,
                    DepthFormat.Depth24Stencil8);

            _renderTargetSceneRight = new RenderTarget2D(
                    GraphicsDevice,
                    GraphicsDevice.Viewport.Width,
                    GraphicsDevice.Viewport.Height,
                    false,
                    SurfaceFormat.Color,
                    DepthFormat.Depth24Stencil8);

            _renderTargetRefractionMask = new RenderTarget2D(
                    GraphicsDevice,
                    GraphicsDevice.Viewport.Width,
                    GraphicsDevice.Viewport.Height,
                    false,
                    SurfaceFormat.Color,
                    DepthFormat.Depth24Stencil8);

            _renderTargetCubeMapFace = new RenderTarget2D(
                    GraphicsDevice,
                    512,
                    512,
                    false,
                    SurfaceFormat.Color,
                    DepthFormat.Depth24Stencil8);

            _renderTargetCubeMapFaceTemp = new RenderTarget2D(
                    GraphicsDevice,
                    512,
                    512,
                    false,
                    SurfaceFormat.Color,
                    DepthFormat.Depth24Stencil8);

            // Edge length 512 and no mipmaps, matching the face targets and _faceData.
            _textureCube = new TextureCube(GraphicsDevice, 512, false, SurfaceFormat.Color);
            _faceData = new Color[512 * 512];

            _defaultViewport = GraphicsDevice.Viewport;
            _leftViewport = _defaultViewport;
            _rightViewport = _defaultViewport;

            // With a 1280x860 viewport this gives left (0,0,640,760) and right (640,0,640,760);
            // the 100-pixel strip below is left for DrawInfo.
            _leftViewport.Width /= 2;
            _rightViewport.Width /= 2;
            _rightViewport.X = _defaultViewport.Width / 2;

            _leftViewport.Height -= 100;
            _rightViewport.Height -= 100;

            // Load & use effects
            clearRenderTargetEffect = Content.Load<Effect>("Shaders/clearRenderTarget");

            // Camera.Initialize has already run through base.Initialize, so the projection
            // captured here is the window-aspect one restored after cube capture.
            _defaultView = Camera.view;
            _defaultProjection = Camera.projection;

            LoadCubeMatrices();
           
            // Seeding the previous state keeps a key held at startup from counting as a fresh
            // press.
            _lastKeyboardState = Keyboard.GetState();
            
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
           
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Allows the game to exit
            if (Keyboard.GetState().IsKeyDown(Keys.Escape))
                this.Exit();

            KeyboardState currentState = Keyboard.GetState();
            // Edge-triggered: a toggle fires only on the frame the key goes from up to down, not
            // while it is held.
            if (currentState.IsKeyDown(Keys.C)&& _lastKeyboardState.IsKeyUp(Keys.C))
            {
                _isDynamicCubeMapping = !_isDynamicCubeMapping;
            }
            if(currentState.IsKeyDown(Keys.V) && _lastKeyboardState.IsKeyUp(Keys.V))
            {
                _cModel.Visible = !_cModel.Visible;
            }

            // Only the first entry of GetPressedKeys is checked, so selection depends on which key
            // is reported first; holding a selection key just reselects it each frame.
            Keys[] keys = Keyboard.GetState().GetPressedKeys();
            if (keys.Length != 0)
            {
                if (keys[0] == Keys.D1 || keys[0] == Keys.D2 || keys[0] == Keys.D3)
                    _leftViewportMethod = keys[0];
                if (keys[0] == Keys.F1 || keys[0] == Keys.F2 || keys[0] == Keys.F3)
                    _rightViewportMethod = keys[0];
            }
                

            _lastKeyboardState = currentState;

            // If the sphere is farther from the camera than the origin, it draws at 1, before the
            // refraction objects at the origin; otherwise at 5, after them. Example: camera at
            // (0,0,-10) gives about 14.1 versus 10, so DrawOrder 1.
            float cModelDistance = Math.Abs(Vector3.Distance(_cModel.Position, Camera.position));
            float sceneDistance = Math.Abs(Vector3.Distance(Vector3.Zero, Camera.position));
            if (cModelDistance > sceneDistance)
                _cModel.DrawOrder = 1;
            else
                _cModel.DrawOrder = 5;

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Clear background to prepare RenderTargets
            GraphicsDevice.SetRenderTargets(
                    _renderTargetSceneLeft,
                    _renderTargetRefractionMask);
            // Clears both bound targets by drawing the clear effect over a full-screen quad.
            clearRenderTargetEffect.Techniques[0].Passes[0].Apply();
            quadRenderer.Render(Vector2.One * -1, Vector2.One);
            GraphicsDevice.SetRenderTargets(null);

            GraphicsDevice.SetRenderTargets(_renderTargetCubeMapFace);
            clearRenderTargetEffect.Techniques[0].Passes[0].Apply();
            quadRenderer.Render(Vector2.One * -1, Vector2.One);
            GraphicsDevice.SetRenderTargets(null);

            GraphicsDevice.SetRenderTargets(_renderTargetCubeMapFaceTemp);
            clearRenderTargetEffect.Techniques[0].Passes[0].Apply();
            quadRenderer.Render(Vector2.One * -1, Vector2.One);
            GraphicsDevice.SetRenderTargets(null);

            // Snapshot of the view computed in this frame's Update, restored after the cube faces
            // overwrite Camera.view.
            _defaultView = Camera.view;

            // Create CubeMaps
            GraphicsDevice.Clear(Color.White);
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            // Hidden during capture so the Snell's law object does not appear in its own
            // environment map.
            _snellsLaw.Visible = false;

            // 90-degree field of view with aspect 1 so the six faces together cover every
            // direction from the origin.
            Camera.projection = _cubeMapProjection;

            for (int i = 0; i < _cubeMapMatrices.Length; i++)
            {
                Camera.view = _cubeMapMatrices[i];

                GraphicsDevice.SetRenderTargets(_renderTargetCubeMapFaceTemp);
                GraphicsDevice.Clear(Color.White);
                
                // Draws every visible component from the origin with this face's view matrix into
                // the temporary target.
                base.Draw(gameTime);
                
                GraphicsDevice.SetRenderTargets(null);

                GraphicsDevice.SetRenderTargets(_renderTargetCubeMapFace);
                GraphicsDevice.Clear(Color.White);
                spriteBatch.Begin();
                // After binding a 512x512 target the viewport is 512x512, so this copies the full
                // face, mirrored horizontally before upload into the cube texture.
                spriteBatch.Draw(_renderTargetCubeMapFaceTemp, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height),
                                                                new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height),
                                                                Color.White, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 1);
                spriteBatch.End();
                GraphicsDevice.SetRenderTargets(null);

                // Reads the face back to the CPU and uploads it to the cube face whose enum value
                // equals i; this round trip happens six times per frame.
                _renderTargetCubeMapFace.GetData<Color>(_faceData);
                _textureCube.SetData<Color>((CubeMapFace)i, _faceData);
            }

            if (_isDynamicCubeMapping)
                _snellsLaw.DynamicCube = _textureCube;
            else
                _snellsLaw.DynamicCube = null;

            // Restores the main camera matrices so the scene passes below render from the viewer,
            // not from the last cube face.
            Camera.view = _defaultView;
            Camera.projection = _defaultProjection;

            // Create Scene with RefractionMask
            if(_leftViewportMethod == Keys.D3)
                _snellsLaw.Visible = true;
            else
                _snellsLaw.Visible = false;

            GraphicsDevice.Clear(Color.Black);
            GraphicsDevice.SetRenderTargets(
                    _renderTargetSceneLeft,
                    _renderTargetRefractionMask);
            // Renders the scene for the left half into its scene target and the mask target at
            // once.
            base.Draw(gameTime);
            GraphicsDevice.SetRenderTargets(null);

            if(_rightViewportMethod == Keys.F3)
                _snellsLaw.Visible = true;
            else
                _snellsLaw.Visible = false;

            GraphicsDevice.Clear(Color.Black);
            GraphicsDevice.SetRenderTargets(
                    _renderTargetSceneRight,
                    _renderTargetRefractionMask);
            base.Draw(gameTime);
            GraphicsDevice.SetRenderTargets(null);

            // Draw final Scene
            GraphicsDevice.Clear(Color.Black);

            // Left Viewport Modus
            GraphicsDevice.Viewport = _leftViewport;
            // Stretches the full-size scene target into the current half viewport, e.g. 1280x860
            // into 640x760.
            DrawBackgroundScene(_renderTargetSceneLeft);

            switch (_leftViewportMethod)
            {
                case Keys.D1:
                    _snellsLaw.Visible = false;
                    _basicRefraction.Scene = _renderTargetSceneLeft;
                    // IsDraw enables the basic technique for just this base.Draw and is reset
                    // afterwards so it stays off in the cube and scene passes.
                    _basicRefraction.IsDraw = true;

                    base.Draw(gameTime);
                    DrawRefractionScale();

                    _basicRefraction.IsDraw = false;
                    break;
                case Keys.D2:
                    _snellsLaw.Visible = false;
                    // The technique reads the scene and the mask from the scene pass;
                    // IsDrawingRefraction is switched on only for this draw.
                    _refractionMask.Scene = _renderTargetSceneLeft;
                    _refractionMask.AlphaMask = _renderTargetRefractionMask;
                    _refractionMask.IsDrawingRefraction = true;

                    base.Draw(gameTime);
                    DrawRefractionScale();
                    DrawAlphaMask();

                    _refractionMask.IsDrawingRefraction = false;
                    break;
                // Snell's law was already drawn into the scene target, so only the IOR label
                // remains.
                case Keys.D3:
                    DrawIndexOfRefraction();
                    break;
            }

            // Right Viewport Modus
            GraphicsDevice.Viewport = _rightViewport;
            DrawBackgroundScene(_renderTargetSceneRight);

            switch (_rightViewportMethod)
            {
                case Keys.F1:
                    _snellsLaw.Visible = false;
                    _basicRefraction.Scene = _renderTargetSceneRight;
                    _basicRefraction.IsDraw = true;

                    // Same sequence as the left half, using the right scene target as input.
                    base.Draw(gameTime);
                    DrawRefractionScale();

                    _basicRefraction.IsDraw = false;
                    break;
                case Keys.F2:
                    _snellsLaw.Visible = false;
                    _refractionMask.Scene = _renderTargetSceneRight;
                    _refractionMask.AlphaMask = _renderTargetRefractionMask;
                    _refractionMask.IsDrawingRefraction = true;

                    base.Draw(gameTime);
                    DrawRefractionScale();
                    DrawAlphaMask();

                    _refractionMask.IsDrawingRefraction = false;
                    break;
                case Keys.F3:
                    DrawIndexOfRefraction();
                    break;
            }

            // Reset Default Viewport
            GraphicsDevice.Viewport = _defaultViewport;
            DrawInfo();
        }

        private void DrawBackgroundScene(RenderTarget2D renderTarget)
        {
            spriteBatch.Begin();
            spriteBatch.Draw(renderTarget, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), Color.White);
            spriteBatch.End();
        }

        private void DrawRefractionScale()
        {
            spriteBatch.Begin();
            // RefractionScale is a static value shared by all actors, shown in fixed-point format.
            spriteBatch.DrawString(font, "RefractionScale: " + Actor.RefractionScale.ToString("F"), new Vector2(10, 10), Color.Black);
            spriteBatch.End();
        }

        private void DrawIndexOfRefraction()
        {
            spriteBatch.Begin();
            spriteBatch.DrawString(font, "IOR: " + Actor.IOR.ToString("F"), new Vector2(10, 10), Color.Black);
            spriteBatch.End();
        }

        private void DrawAlphaMask()
        {
            spriteBatch.Begin();
            // Shows the mask as a 200x200 thumbnail in the bottom-right corner of the current half
            // viewport.
            spriteBatch.Draw(_renderTargetRefractionMask, new Rectangle(GraphicsDevice.Viewport.Width-200, GraphicsDevice.Viewport.Height-200, 200, 200), Color.White);
            spriteBatch.End();
        }

        private void DrawInfo()
        {
            spriteBatch.Begin();
            // Rows sit 100, 80, 60 and 40 pixels above the bottom, inside the strip the half
            // viewports leave free.
            spriteBatch.DrawString(font, "RefractionMethods:", new Vector2(10, GraphicsDevice.Viewport.Height-100), Color.White);
            spriteBatch.DrawString(font, "LeftViewport: 1 - 2 - 3", new Vector2(10, GraphicsDevice.Viewport.Height-80), Color.White);
            spriteBatch.DrawString(font, "RightViewport: F1 - F2 - F3", new Vector2(10, GraphicsDevice.Viewport.Height - 60), Color.White);

            spriteBatch.DrawString(font, "+/-: RefractionScale/IOR", new Vector2(450, GraphicsDevice.Viewport.Height - 100), Color.White);
            spriteBatch.DrawString(font, "V: Disable Metallic Sphere", new Vector2(450, GraphicsDevice.Viewport.Height - 80), Color.White);

            spriteBatch.DrawString(font, "Snell's Law Modi:", new Vector2(900, GraphicsDevice.Viewport.Height - 100), Color.White);
            spriteBatch.DrawString(font, "HLSL Refraction Method: H", new Vector2(900, GraphicsDevice.Viewport.Height - 80), Color.White);
            spriteBatch.DrawString(font, "Dynamic/Static CubeMap: C", new Vector2(900, GraphicsDevice.Viewport.Height - 60), Color.White);
            
            spriteBatch.DrawString(font, "(1/F1: SimpleRefraction), (2/F2: AlphaMaskRefraction), (3/F3: Snell's Law)", new Vector2(10, GraphicsDevice.Viewport.Height - 40), Color.White);
            
            spriteBatch.End();
        }

        private void LoadCubeMatrices()
        {
            // Cube faces use a 90-degree, aspect-1 projection with the same 0.1 to 10000 range as
            // the main camera.
            _cubeMapProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1.0f, 0.1f, 10000);

            // All faces are captured from the origin, where the refraction objects are placed.
            Vector3 pos = Vector3.Zero;
            
            _cubeMapMatrices[0] = Matrix.CreateLookAt(pos, pos + Vector3.UnitX, Vector3.Up);
            _cubeMapMatrices[1] = Matrix.CreateLookAt(pos, pos - Vector3.UnitX, Vector3.Up);
            // Looking along Y, Up would be parallel to the view direction, so the up and down
            // faces use -Z and +Z as up vectors instead.
            _cubeMapMatrices[2] = Matrix.CreateLookAt(pos, pos + Vector3.UnitY, -Vector3.UnitZ);
            _cubeMapMatrices[3] = Matrix.CreateLookAt(pos, pos - Vector3.UnitY, Vector3.UnitZ);
            _cubeMapMatrices[4] = Matrix.CreateLookAt(pos, pos + Vector3.UnitZ, Vector3.Up);
            _cubeMapMatrices[5] = Matrix.CreateLookAt(pos, pos - Vector3.UnitZ, Vector3.Up);

        }
    }
}
