/*
 * Turns mouse and keyboard input into a free-flying camera that writes the shared static Position
 * and View. Each active Update measures mouse movement since the last frame, maps button
 * combinations to moves or turns, scales them by elapsed milliseconds and recenters the cursor. It
 * then applies Rotate and Translate, rebuilds the side and forward axes and builds View from
 * Position toward Position plus the look vector, before base.Update recomputes the frustum.
 * Translate uses the previous frame's axes, which are still zero on the first Update, so that
 * frame only moves vertically.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WaterExample
{
    public class TargetCamera : Camera
    {
        #region Fields

        private Vector3 _target, _lookAt, _side, _forward;

        private MouseState _lastMouseState;

        private Vector2 _mouseDistance;
        #endregion

        #region Properties

        public Vector3 Target
        {
            get { return _target; }
        }

        public Vector3 LookAt
        {
            get { return _lookAt; }
        }

        public Vector3 Side
        {
            get { return _side; }
        }

        public Vector3 Forward
        {
            get { return _forward; }
        }

        public Vector3 Up
        {
            get { return Vector3.Cross(_side, _lookAt); }
        }

        #endregion

        #region Constructor

        public TargetCamera(Vector3 position, Vector3 target, Game game) : base(game)
        {
            SetPosition(position);
            _target = target;
            // The initial look vector is not normalized; Rotate normalizes it on the first Update.
            _lookAt = target - position;
        }
        #endregion

        #region Methods

        public void Rotate(float yawChange, float pitchChange)
        {
            // Pitch is clamped to 0.2 rad per call. If the look direction comes within about 8
            // degrees of straight up or down (dot above 0.99), the pitch is turned back, which
            // keeps the later cross product with Up from collapsing to zero.
            pitchChange = MathHelper.Clamp(pitchChange, -.2f, .2f);
            _lookAt = Vector3.TransformNormal(_lookAt, Matrix.CreateFromAxisAngle(_side, pitchChange));
            _lookAt = Vector3.TransformNormal(_lookAt, Matrix.CreateFromAxisAngle(Vector3.Up, yawChange));
            _lookAt.Normalize();

            if (Math.Abs(Vector3.Dot(Vector3.Up, _lookAt)) > .99)
                _lookAt = Vector3.TransformNormal(_lookAt, Matrix.CreateFromAxisAngle(_side, -pitchChange));
        }

        public void Translate(Vector3 positionChange)
        {
            Position += positionChange.Z * _forward;
            Position += positionChange.X * _side;
            Position += positionChange.Y * Vector3.Up;
        }

        public override void Update(GameTime gameTime)
        {
            if (IsAppActive)
            {
                MouseState currentMouseState = Mouse.GetState();
                _mouseDistance.X = currentMouseState.X - _lastMouseState.X;
                _mouseDistance.Y = currentMouseState.Y - _lastMouseState.Y;
                _mouseDistance *= 0.1f;
                Vector3 moveTo = Vector3.Zero;
                float pitchChange = 0.0f, yawChange = 0.0f;
                // Left drag moves forward or back and yaws, right drag pitches and yaws, and both
                // buttons strafe sideways and vertically.
                if (currentMouseState.LeftButton == ButtonState.Pressed && currentMouseState.RightButton != ButtonState.Pressed)
                {
                    moveTo.Z -= _mouseDistance.Y; //Vor/Zurück
                    yawChange = -_mouseDistance.X; //Rotation
                }
                if (currentMouseState.LeftButton != ButtonState.Pressed && currentMouseState.RightButton == ButtonState.Pressed)
                {
                    pitchChange = -_mouseDistance.Y; //Rotation
                    yawChange = -_mouseDistance.X; //Rotation
                }
                if (currentMouseState.LeftButton == ButtonState.Pressed && currentMouseState.RightButton == ButtonState.Pressed)
                {
                    moveTo.Y -= _mouseDistance.Y;
                    moveTo.X += _mouseDistance.X;
                }
                if (Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.W))
                {
                    // Translate reads +Z as forward, so W adds Vector3.Backward (0,0,1) to move
                    // ahead, and S does the reverse.
                    moveTo += Vector3.Backward;
                }
                if (Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.S))
                {
                    moveTo += Vector3.Forward;
                }
                if (Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.A))
                {
                    moveTo += Vector3.Left;
                }
                if (Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.D))
                {
                    moveTo += Vector3.Right;
                }
                // Example for a 16 ms frame: a key press moves 0.8 units. With a button held, a
                // 20-pixel sideways mouse move becomes 2 after the 0.1 scale, giving a yaw of
                // -0.032 rad.
                moveTo *= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.05f;
                yawChange *= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;
                pitchChange *= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;
                Mouse.SetPosition(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2);

                Rotate(yawChange, pitchChange);
                Translate(moveTo);

                // The state is read again after recentering, so the next frame's delta is measured
                // from the centre and not from the jump.
                currentMouseState = Mouse.GetState();
                _lastMouseState = currentMouseState;
                // Side is horizontal, and forward is the look direction flattened onto the ground
                // plane, so W and S keep the camera's height whatever the pitch.
                _side = Vector3.Normalize(Vector3.Cross(_lookAt, Vector3.Up));
                _forward = Vector3.Normalize(Vector3.Cross(Vector3.Up, _side));

                _target = Position + _lookAt;


                View = Matrix.CreateLookAt(Position, _target, Vector3.Up);
                base.Update(gameTime);
            }
        }
        #endregion
    }

}
