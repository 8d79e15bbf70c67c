#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Refraction
{
    /// <summary>
    /// A first person camera.
    /// Allows the player to freely rotate, translate and always have a target.
    /// </summary>
    public class TargetCamera: Camera
    {
        // Default camera values
        Vector3 target; // Camera's target
        Vector3 lookAt; // Direction the camera is looking
        Vector3 side; // Camera's current side vector
        Vector3 forward; // Camera's current forward vector
        Vector3 up; // Camera's current up vector
        MouseState lastMouseState; // Last recorded mouse state
        Vector2 mouseDistance; // Distance between the last mouse state and the current mouse state

        /// <summary>
        /// Get the camera's target.
        /// </summary>
        public Vector3 Target
        {
            get { return target; }
        }

        /// <summary>
        /// Get the camera's look at vector.
        /// </summary>
        public Vector3 LookAt
        {
            get { return lookAt; }
        }

        /// <summary>
        /// Get the camera's side vector. 
        /// </summary>
        public Vector3 Side
        {
            get { return side; }
        }

        /// <summary>
        /// Get the camera's forward vector.
        /// </summary>
        public Vector3 Forward
        {
            get { return forward; }
        }

        /// <summary>
        /// Get the camera's up vector.
        /// </summary>
        public Vector3 Up
        {
            get
            {
                return Vector3.Cross(side, lookAt);
            }
        }

        /// <summary>
        /// Creates a first person camera.
        /// </summary>
        /// <param name="position">The camera's initial position.</param>
        /// <param name="target">The camera's initial target.</param>
        /// <param name="game">The game object.</param>
        public TargetCamera(Vector3 position, Vector3 target, Game game): base(game)
        {
            SetPosition(position);
            this.target = target;
            lookAt = target - position; // lookat initial
        }

        /// <summary>
        /// Rotate the camera around its target using the yaw and pitch angles.
        /// </summary>
        /// <param name="yawChange">The amount in radians to rotate around the Up vector.</param>
        /// <param name="pitchChange">The amount in radians to rotate around the Side vector.</param>
        public void Rotate(float yawChange, float pitchChange)
        {
            pitchChange = MathHelper.Clamp(pitchChange, -0.2f, 0.2f);
            lookAt = Vector3.TransformNormal(lookAt, Matrix.CreateFromAxisAngle(side, pitchChange));
            lookAt = Vector3.TransformNormal(lookAt, Matrix.CreateFromAxisAngle(Vector3.Up, yawChange));
            lookAt.Normalize();
            if (Math.Abs(Vector3.Dot(Vector3.Up, lookAt)) > 0.99)
                lookAt = Vector3.TransformNormal(lookAt, Matrix.CreateFromAxisAngle(side, -pitchChange));
        }

        /// <summary>
        /// Translate (move) the camera by a certain offset.
        /// </summary>
        /// <param name="positionChange">The offset vector to add to the current position.</param>
        public void Translate(Vector3 positionChange)
        {
            position += positionChange.Z * forward;
            position += positionChange.X * side;
            position += positionChange.Y * Vector3.Up;
        }

        /// <summary>
        /// Updates the camera.
        /// </summary>
        /// <param name="gameTime">The game timer object.</param>
        public override void Update(GameTime gameTime)
        {
            if (IsAppActive)
            {
                // Mouse controls, w/a/s/d movement
                // Determine the change of rotation and position based on the keyboard and mouse input
                // Here I've used the right mouse button to drag, left to forward/backward, both to up/down
                MouseState currentState = Mouse.GetState();
                mouseDistance.X = currentState.X - lastMouseState.X;
                mouseDistance.Y = currentState.Y - lastMouseState.Y;
                mouseDistance *= 0.1f;
                Vector3 positionChange = Vector3.Zero;
                float yawChange = 0;
                float pitchChange = 0;
                if (currentState.LeftButton == ButtonState.Pressed && currentState.RightButton != ButtonState.Pressed)
                {
                    positionChange.Z -= mouseDistance.Y;
                    yawChange = -mouseDistance.X;
                }
                if (currentState.LeftButton != ButtonState.Pressed && currentState.RightButton == ButtonState.Pressed)
                {
                    pitchChange = -mouseDistance.Y;
                    yawChange = -mouseDistance.X;
                }
                if (currentState.LeftButton == ButtonState.Pressed && currentState.RightButton == ButtonState.Pressed)
                {
                    positionChange.Y -= mouseDistance.Y;
                    positionChange.X += mouseDistance.X;
                }
                if (Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.W))
                {
                    positionChange += Vector3.Backward;
                }
                if (Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.S))
                {
                    positionChange += Vector3.Forward;
                }
                if (Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.A))
                {
                    positionChange += Vector3.Left;
                }
                if (Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.D))
                {
                    positionChange += Vector3.Right;
                }

                // Limit the rate of change based on the game time and position scalar
                positionChange *= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.05f;
                yawChange *= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;
                pitchChange *= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;

                // Reset the mouse position after the distance was calculated
                Mouse.SetPosition(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2);

                Rotate(yawChange, pitchChange);
                Translate(positionChange);

                // The last mouse state is now the current one
                currentState = Mouse.GetState();
                lastMouseState = currentState;

                // Recalculate the reference vectors for the sake of accuracy
                side = Vector3.Normalize(Vector3.Cross(lookAt, Vector3.Up));
                forward = Vector3.Normalize(Vector3.Cross(Vector3.Up, side));

                target = position + lookAt;

                // Recalculate the view matrix
                view = Matrix.CreateLookAt(position, target, Vector3.Up);
                
                base.Update(gameTime);
            }
        }
    }
}
