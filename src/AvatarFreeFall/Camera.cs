using System;
using BEPUphysics;
using BEPUphysics.BroadPhaseSystems;
using BEPUphysics.DataStructures;
using BEPUphysics.Entities;
using BEPUphysics.MathExtensions;
using Microsoft.Xna.Framework;

namespace AvatarFreeFall
{
    /// <summary>
    /// Free or chase camera; the view is rebuilt each Update from yaw, pitch, roll and Position.
    /// </summary>
    public class Camera
    {
        Vector3 lastPos;

        Vector3 pos;
        float yaw;
        float pitch;
        float roll;
        public Vector3 Position
        {
            get
            {
                return pos;
            }
            set
            {
                // lastPos keeps the previous position so Update can nudge yaw by the vertical move
                // between frames.
                lastPos = pos;
                pos = value;
            }
        }
        public float Yaw
        {
            get
            {
                return yaw;
            }
            set
            {
                yaw = MathHelper.WrapAngle(value);
            }
        }
        public float Roll
        {
            get
            {
                return roll;
            }
            set
            {
                roll = MathHelper.WrapAngle(value);
            }
        }
        public float Pitch
        {
            get
            {
                return pitch;
            }
            set
            {
                pitch = value;
                // Keeps pitch Pi/200 short of straight up or down, where yaw and view direction
                // would become degenerate.
                if (pitch > MathHelper.PiOver2 - MathHelper.Pi / 200)
                {
                    pitch = MathHelper.PiOver2 - MathHelper.Pi / 200;
                }
                else if (pitch < -MathHelper.PiOver2 + MathHelper.Pi / 200)
                {
                    pitch = -MathHelper.PiOver2 + MathHelper.Pi / 200;
                }
            }
        }
        public float Speed
        {
            get;
            set;
        }

        public Matrix ViewMatrix
        {
            get;
            private set;
        }
        public Matrix ProjectionMatrix
        {
            get;
            set;
        }

        public Matrix WorldMatrix
        {
            get;
            private set;
        }

        /// <summary>
        /// This camera supports basic chase camera behavior.
        /// </summary>
        /// <param name="target">Entity which the camera should chase.</param>
        /// <param name="offset">Distance the camera should keep from the target.</param>
        /// <param name="transform">Whether or not to apply the target's orientation matrix to the offset.
        /// Setting this to false allows you to keep the camera on the same side of the target,
        /// while setting it to true can make the camera swing around based on the target's orientation.</param>
        /// <param name="distance">Distance to intersect with the space.  This allows the camera to be pulled closer to the target if something is in the way.</param>
        public void ActivateChaseCameraMode(Entity target, Vector3 offset, bool transform, float distance)
        {
            entityToChase = target;
            offsetFromChaseTarget = offset;
            transformOffset = transform;
            distanceToTarget = distance;
            isChaseCameraMode = true;
        }

        /// <summary>
        /// Deactivates the chase camera.
        /// </summary>
        public void DeactivateChaseCameraMode()
        {
            isChaseCameraMode = false;
        }

        /// <summary>
        /// Whether or not the camera responds to manual movement controls.
        /// Chase camera mode overrides manual movement settings.
        /// </summary>
        public bool UseMovementControls = true;

        public Camera(Vector3 pos, float s, float p, float y, Matrix projMatrix)
        {
            Position = pos;
            Speed = s;
            Yaw = y;
            Pitch = p;
            ProjectionMatrix = projMatrix;
            // Stored once as a delegate so each ray cast does not allocate a new one.
            rayCastFilter = RayCastFilter;
        }

        /// <summary>
        /// Filters hit results to make sure that the camera doesn't collide with the entity it is chasing.
        /// </summary>
        /// <param name="entry">Entry to analyze.</param>
        /// <returns>Whether or not the ray should hit the object.</returns>
        bool RayCastFilter(BroadPhaseEntry entry)
        {
            // Skips the chased body itself and anything whose personal rule is stricter than
            // Normal, such as no-collide entries.
            return entry != entityToChase.CollisionInformation &&
                   entry.CollisionRules.Personal <= BEPUphysics.CollisionRuleManagement.CollisionRule.Normal;
        }

        public void MoveForward(float distance)
        {
            Position += WorldMatrix.Forward * distance;
        }

        public Vector3 Forward
        {
            get
            {
                return WorldMatrix.Forward;
            }
        }

        public Vector3 Right
        {
            get
            {
                return WorldMatrix.Right;
            }
        }
        public void MoveRight(float distance)
        {
            Position += WorldMatrix.Right * distance;
        }
        public void MoveUp(float distance)
        {
            Position += new Vector3(0, distance, 0);
        }

        float distanceToTarget;
        Entity entityToChase;
        Vector3 offsetFromChaseTarget;
        bool isChaseCameraMode;
        bool transformOffset;

        Func<BroadPhaseEntry, bool> rayCastFilter;

        /// <summary>
        /// Updates the camera's position based on the time since the previous frame.
        /// </summary>
        public void Update(TimeTracker gameTime)
        {
            // Update clamps tighter than the setter (Pi/100 rather than Pi/200), so a pitch that
            // is accepted can still be pulled in here.
            if (pitch > MathHelper.PiOver2 - MathHelper.Pi / 100)
            {
                pitch = MathHelper.PiOver2 - MathHelper.Pi / 100;
            }
            if (pitch < -MathHelper.PiOver2 + MathHelper.Pi / 100)
            {
                pitch = -MathHelper.PiOver2 + MathHelper.Pi / 100;
            }
            // Base rotation of -90 degrees about X comes before yaw, pitch and roll, so with all
            // three at zero the camera looks down.
            WorldMatrix = Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), -(float)Math.PI / 2);
            WorldMatrix = WorldMatrix * (Matrix.CreateFromYawPitchRoll(Yaw, Pitch, Roll));


            if (isChaseCameraMode)
            {
                //Update the camera's position to match the state of the object it is trailing.
                //The interpolated states prevent jitter caused by mismatches between rendering frequencies and simulation steps.
                Vector3 desiredCameraOffset;
                if (transformOffset)
                {
                    // Interpolated states are used so the camera follows what is drawn rather than
                    // the last physics step.
                    desiredCameraOffset = Matrix3X3.Transform(offsetFromChaseTarget, entityToChase.BufferedStates.InterpolatedStates.OrientationMatrix);
                }
                else
                {
                    desiredCameraOffset = offsetFromChaseTarget;
                }

                var position = entityToChase.BufferedStates.InterpolatedStates.Position + desiredCameraOffset;

                var backward = WorldMatrix.Backward;
                RayCastResult result;
                // The ray runs backward from the target point; a hit pulls the camera in to T so
                // geometry does not sit between it and the target.
                if (entityToChase.Space.RayCast(new Ray(position, backward), distanceToTarget, rayCastFilter, out result))
                {
                    Position = position + backward * result.HitData.T;
                }
                else
                {
                    Position = position + backward * distanceToTarget;
                }
            }

            // Translation must come after rotation so the camera turns about its own position.
            WorldMatrix *= Matrix.CreateTranslation(Position);
            ViewMatrix = Matrix.Invert(WorldMatrix);
            // lastPos is the position at the previous Update; e.g. a rise of 10 units turns yaw
            // by -0.02 radians. The raw field is written, so no wrap is applied here.
            yaw += (lastPos - Position).Y * 0.002f;
            lastPos = pos;
        }
    }
}
