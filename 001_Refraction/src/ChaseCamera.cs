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
    /// A chase camera that follows an object around using spring physics.
    /// </summary>
    public class ChaseCamera: Camera
    {
        // Default camera values
        Vector3 position; // Camera's current position
        Vector3 target; // Camera's current target
        
        public float Springiness
        {
            get
            {
                return springiness;
            }

            set
            {
                springiness = MathHelper.Clamp(value, 0.0f, 1.0f);
            }
        }

        Vector3 followTargetPosition; // Position of the following target
        Vector3 followTargetRotation; // Rotation of the following target

        Vector3 positionOffset; // Distance position offset of the follow target
        Vector3 targetOffset; // Distance target offset of the follow target
        Vector3 relativeCameraRotation; // Rotational offset of the follow target

        float springiness = 0.15f; // Spring dampness, avoids jittering
        
        Vector3 forward; // Camera's current forward vector
        Vector3 side; // Camera's current side vector
        Vector3 up; // Camera's current up vector
        MouseState lastMouseState; // Last recorded mouse state
        Vector2 mouseDistance; // Distance between the last mouse state and the current mouse state

        /// <summary>
        /// Get the camera's position.
        /// </summary>
        public Vector3 Position
        {
            get { return position; }
        }

        /// <summary>
        /// Get the camera's target.
        /// </summary>
        public Vector3 Target
        {
            get { return target; }
        }

        /// <summary>
        /// Get the camera's rotation.
        /// </summary>
        public Vector3 RelativeCameraRotation
        {
            get { return relativeCameraRotation; }
        }

        public Vector3 ForwardVector
        {
            get { return forward; }
            set { forward = value; }
        }

        public Vector3 SideVector
        {
            get { return side; }
            set { side = value; }
        }

        /// <summary>
        /// The rotated up vector.
        /// </summary>
        public Vector3 Up
        {
            get
            {
                return up;
            }
        }

        /// <summary>
        /// Creates a chase camera.
        /// </summary>
        /// <param name="positionOffset">Position offset in relation to the object.</param>
        /// <param name="targetOffset">Target offset in relation to the object.</param>
        /// <param name="relativeCameraRotation">Rotational offset of the camera.</param>
        /// <param name="game">The game object.</param>
        public ChaseCamera(Vector3 positionOffset, Vector3 targetOffset, Vector3 relativeCameraRotation, Game game)
            : base(game)
        {
            this.positionOffset =  positionOffset;
            this.targetOffset = targetOffset;
            this.relativeCameraRotation = relativeCameraRotation;
        }

        /// <summary>
        /// Update the position and rotation of the chase camera to follow whatever it's chasing.
        /// </summary>
        /// <param name="newFollowTargetPosition">The position of the target object.</param>
        /// <param name="newFollowTargetRotation">The rotation of the target object.</param>
        public void Move(Vector3 newFollowTargetPosition, Vector3 newFollowTargetRotation)
        {
            followTargetPosition = newFollowTargetPosition;
            followTargetRotation = newFollowTargetRotation;
        }

        /// <summary>
        /// Rotate the follow target around manually.
        /// </summary>
        /// <param name="rotationChange">The amount to rotate around certain vectors in radians.</param>
        public void Rotate(Vector3 rotationChange)
        {
            relativeCameraRotation = rotationChange;
        }

        /// <summary>
        /// Updates the camera.
        /// </summary>
        /// <param name="gameTime">The game timer object.</param>
        public override void Update(GameTime gameTime)
        {
            forward = new Vector3(target.X - position.X, 0.0f, target.Z - position.Z);
            if (forward != Vector3.Zero)
                forward.Normalize();
            side = Vector3.Cross(forward, Vector3.Up);
            if (side != Vector3.Zero)
                side.Normalize();
            if (IsAppActive)
            {
                MouseState currentState = Mouse.GetState();
                mouseDistance.X = currentState.X - lastMouseState.X;
                mouseDistance.Y = currentState.Y - lastMouseState.Y;
                mouseDistance *= 0.1f;
                if (currentState.LeftButton == ButtonState.Pressed && currentState.RightButton != ButtonState.Pressed) // zoom
                {
                    positionOffset -= mouseDistance.Y * forward;
                    targetOffset -= mouseDistance.Y * forward;
                    targetOffset += mouseDistance.X * side * 1.125f;
                }
                if (currentState.LeftButton != ButtonState.Pressed && currentState.RightButton == ButtonState.Pressed) // upndown
                {
                    targetOffset -= mouseDistance.Y * Vector3.Up * 1.125f;
                    targetOffset += mouseDistance.X * side * 1.125f;
                }
                if (currentState.LeftButton == ButtonState.Pressed && currentState.RightButton == ButtonState.Pressed) // drag
                {
                    positionOffset -= mouseDistance.Y * Vector3.Up;
                    targetOffset -= mouseDistance.Y * Vector3.Up;
                    positionOffset += mouseDistance.X * side;
                    targetOffset += mouseDistance.X * side;
                }
                if (Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.W))
                {
                    positionOffset += forward;
                    targetOffset += forward;
                }
                if (Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.S))
                {
                    positionOffset -= forward;
                    targetOffset -= forward;
                }
                if (Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.A))
                {
                    positionOffset -= side;
                    targetOffset -= side;
                }
                if (Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.D))
                {
                    positionOffset += side;
                    targetOffset += side;
                }
                
                
                
                // Reset the mouse position after the distance was calculated
                Mouse.SetPosition(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2);
                currentState = Mouse.GetState();
                lastMouseState = currentState;
            }

            // Add the relative rotation to the target
            Vector3 rotation = followTargetRotation + relativeCameraRotation;

            // Generate rotation matrix (clamping vertical)
            Matrix rotationMatrix = Matrix.CreateFromYawPitchRoll(
                rotation.Y,
                MathHelper.Clamp(rotation.X, -1, 0.2f),
                rotation.Z);

            // The new desired position
            Vector3 desiredPosition = followTargetPosition + Vector3.Transform(positionOffset, rotationMatrix);

            // Interpolate the position for spring dampening
            position = Vector3.Lerp(position, desiredPosition, springiness);

            // Calculate the target and up vector based on the rotation matrix
            target = followTargetPosition + Vector3.Transform(targetOffset, rotationMatrix);
            up = Vector3.Transform(Vector3.Up, rotationMatrix);

            // Calculate the new view matrix
            view = Matrix.CreateLookAt(position, target, up);
            
            base.Update(gameTime);
        }
    }
}
