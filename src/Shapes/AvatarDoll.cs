/*
 * Builds a physics ragdoll of 14 boxes sized from an avatar's skeleton, joins them with 13
 * BaseJointController motors and a set of twist limits, and draws the avatar posed from the
 * relative rotations of those boxes. Until the AvatarHandler reports ready, a single 1x1x1 box
 * stands in, and Update keeps polling so Init can swap the ragdoll in later. Each Update stiffens
 * or relaxes every motor depending on whether the doll is curled. That state comes from a
 * PlayerGameData object or, when none is attached, from the A button of the active controller.
 * WriteProperties and ReadProperties copy per-entity state to and from PlayerGameData by list
 * index, so both sides depend on Init's fixed entity order.
 */
using System;
using System.Collections.Generic;
using Avatar;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.CollisionShapes.ConvexShapes;
using AvatarFreeFall;
using GameplayComponents;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.MathExtensions;
using BEPUphysics.Constraints.TwoEntity.JointLimits;
using Controllers;
using BEPUphysics;


namespace Shapes
{
    //class used for holding all the shapes needed for this particular object. The entities list declared in ShapeController holds all the entities needed
    public class AvatarDoll : ShapeController
    {
        //primitives for this shape. The entities hold all the models, these are used for when a model is unavailable
        List<Primitives3D.GeometricPrimitive> m_primitives;

        /// <summary>
        /// Supplies the bone positions Init measures, tells whether the avatar is ready, and
        /// receives the joint rotations and matrices in Draw.
        /// </summary>
        AvatarHandler m_avatarHandler;
        
        /// <summary>
        /// Spawn position kept so Init can still build the ragdoll there when the avatar becomes
        /// ready in a later Update.
        /// </summary>
        Vector3 m_vStartPos;
        /// <summary>
        /// False while only the placeholder box exists; once true, Init has run and Draw poses the
        /// avatar, and Init is not called again.
        /// </summary>
        bool m_bLoaded;
        /// <summary>
        /// Lower leg plus upper leg plus half the hip height, set by Init; Draw moves the avatar
        /// root this far from the lower torso centre along its down axis. Stays 0 before Init.
        /// </summary>
        float m_fDistToLowerTorso;

        /// <summary>
        /// Named handles to the boxes Init creates; they stay null until Init runs.
        /// </summary>
        Entity leftFoot;
        Entity rightFoot;

        Entity leftLegUpper;
        Entity leftLegLower;

        Entity rightLegUpper;
        Entity rightLegLower;

        Entity head;

        Entity leftArmUpper;
        Entity leftArmLower;
        Entity rightArmUpper;
        Entity rightArmLower;

        Entity bodyLower;
        Entity bodyUpper;
        Entity bodyMid;

        /// <summary>
        /// One motor per joint in creation order: 0 left hip, 1 left knee, 2 left ankle, 3 right
        /// hip, 4 right knee, 5 right ankle, 6 lower-to-mid torso, 7 mid-to-upper torso, 8 neck, 9
        /// left shoulder, 10 left elbow, 11 right shoulder, 12 right elbow. Init's controller
        /// actions index into this order. Null until Init, which makes Update return early.
        /// </summary>
        List<BaseJointController> m_motors;
        
        /// <summary>
        /// Null means the doll reads the local controller; once WriteProperties or ReadProperties
        /// attaches a data object, stick and curl input come from it instead.
        /// </summary>
        PlayerGameData m_myData;
        int m_playerIndex;

        AvatarFreeFall.World m_sim;

        //constructor
        public AvatarDoll(AvatarFreeFall.World sim, Vector3 pos, AvatarFreeFall.Game1 game, AvatarHandler avatarHandler, int playerIndex)
            : base(sim)
        {
            m_sim = sim;
            m_playerIndex = playerIndex;

            m_vStartPos = pos;
            m_avatarHandler = avatarHandler;

            m_fDistToLowerTorso = 0;

            m_objType = Screens.GameScreen.ENT_TYPES.DOLL;

            // If the avatar data is already available the full ragdoll is built now; otherwise a
            // placeholder box is created and Update retries Init each frame until IsReady turns
            // true.
            if (m_avatarHandler.IsReady && !m_bLoaded)
            {
                m_bLoaded = true;
                Init(m_avatarHandler, m_vStartPos);
            }
            else
            {
                // Placeholder: a 1x1x1 box of mass 10 at the spawn point, added to the entity list
                // and the physics space so GetDefaultPart, GetAverageVel and similar calls have a
                // body before Init; Init removes it again.
                Box pLower = new Box(pos, 1, 1, 1, 10);
                m_entities.Add(pLower);

                sim.Space.Add(pLower);

                AddShapeToRender(pLower, sim);

                // Turns the placeholder to the camera's world orientation.
                Quaternion q = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);

                pLower.Orientation = q;
                m_bLoaded = false;
                // One cube primitive for the single placeholder entity, keeping the primitive list
                // index-aligned with m_entities.
                m_primitives = new List<Primitives3D.GeometricPrimitive>();

                m_primitives.Add(new Primitives3D.CubePrimitive(sim.Game.GraphicsDevice));
            }

            // Starts with no data object, so input comes from the local controller.
            m_myData = null;
        }

        public bool Landed
        {
            set;
            get;
        }

        public bool IsLocal 
        { 
            set; 
            get;
        }

        /// <summary>
        /// Snapshots every entity's position, orientation and velocities into the data arrays at
        /// the same index as in m_entities; the arrays must be at least m_entities.Count long,
        /// which is 14 after Init. Keeping the data also makes later GetLeftStick and GetCurled
        /// calls read from it, and marks the doll as local.
        /// </summary>
        public void WriteProperties(PlayerGameData data)
        {
            for (int i = 0; i < m_entities.Count; ++i)
            {
                data.positions[i] = m_entities[i].Position;
                data.orientations[i] = m_entities[i].Orientation;
                data.linearVelocities[i] = m_entities[i].LinearVelocity;
                data.angularVelocities[i] = m_entities[i].AngularVelocity;
            }

            m_myData = data;

            this.IsLocal = true;
        }

        /// <summary>
        /// Applies a received snapshot only when isNewData is set, rebuilding each world transform
        /// as rotation then translation and restoring both velocities; index i must mean the same
        /// body part as on the writer's side. The flag is then cleared so the same snapshot is not
        /// applied again on the next call, and the doll is marked remote.
        /// </summary>
        public void ReadProperties(PlayerGameData data)
        {
            if (data.isNewData == true)
            {
                for (int i = 0; i < m_entities.Count; ++i)
                {
                    m_entities[i].WorldTransform = Matrix.CreateFromQuaternion(data.orientations[i]) * Matrix.CreateTranslation(data.positions[i]);
                    m_entities[i].LinearVelocity = data.linearVelocities[i];
                    m_entities[i].AngularVelocity = data.angularVelocities[i];
                }
            }

            data.isNewData = false;
            m_myData = data;

            this.IsLocal = false;
        }

        /// <summary>
        /// Returns the steering stick in world X/Z. With attached data it is the stored stick, or
        /// zero once hasEnded is set. Otherwise it comes from the controller through GetThumbStick,
        /// and the doll is marked local.
        /// </summary>
        public Vector2 GetLeftStick()
        {
            if (m_myData != null)
            {
                if (m_myData.hasEnded == true)
                {
                    return new Vector2(0, 0);
                }
                else
                {
                    return m_myData.stickInput;
                }
            }

            this.IsLocal = true;

            return AvatarDoll.GetThumbStick(this.m_world.Game.Camera);
        }

        //acquire vector 
        public static Vector2 GetThumbStick(Camera cam)
        {
            Vector3 forward = cam.Forward;
            Vector3 right = cam.Right;

            forward.Y = 0;
            right.Y = 0;

            forward.Normalize();
            right.Normalize();
            // Forward and right come from the camera yaw on the ground plane: forward = -(sin yaw,
            // 0, cos yaw), right = (-forward.Z, 0, forward.X). At yaw 0, forward is (0,0,-1) and
            // right is (1,0,0).
            forward = -new Vector3((float)Math.Sin(cam.Yaw), 0, (float)Math.Cos(cam.Yaw));
            right = new Vector3(-forward.Z, 0, forward.X);


            // Stick X scales right and stick Y scales forward, and the result's X and Z are packed
            // into the returned Vector2. At yaw 0, pushing straight up, stick (0,1), yields
            // (0,-1), that is world -Z.
            Vector2 stick = ControlManager.LeftStick(ControlManager.ActiveMenuIndex);
            Vector3 temp = (stick.X * right) + (stick.Y * forward);
            stick.X = temp.X;
            stick.Y = temp.Z;
            return stick;
        }

        /// <summary>
        /// From the attached data's isCurled (false once hasEnded), or otherwise true while button
        /// A is held on the active controller.
        /// </summary>
        public bool GetCurled()
        {
            if (m_myData != null)
            {
                if (m_myData.hasEnded)
                {
                    return false;
                }
                else
                {
                    return m_myData.isCurled;
                }
            }

            return ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.A);
        }

        public int LocalPlayerIndex { get { return m_playerIndex; } }

        //update
        public override void Update(TimeTracker gameTime)
        {
            // Polls the avatar handler each frame so a pending avatar can finish loading; the
            // ragdoll is built on the first frame IsReady is true.
            if (m_avatarHandler != null)
            {
                m_avatarHandler.Update();
            }

            if (m_bLoaded == false)
            {
                if (m_avatarHandler.IsReady)
                {
                    m_bLoaded = true;
                    Init(m_avatarHandler, m_vStartPos);
                }
            }

            // Still on the placeholder box, so there are no motors to drive.
            if (m_motors == null)
            {
                return;
            }

            // Motors update before their tension and mode are adjusted below, so values set below
            // reach the motors on the next call.
            for (int i = 0; i < m_motors.Count; ++i)
            {
                m_motors[i].Update(gameTime);
            }

            // Tension cycle per motor. Curling while tension is at most 5000 jumps to 10000;
            // releasing from above 5000 drops to 2500; otherwise a joint still in ANGLE mode at or
            // below 5000 loses ElapsedMilli per update until it falls under 1300, then goes to
            // NONE at 1300. While held, 10000 matches no branch and stays. With ElapsedMilli 16,
            // 2500 reaches 1300 after 75 updates, 1284 on the next, and goes to NONE on the one
            // after.
            for (int i = 0; i < m_motors.Count; ++i)
            {
                if (m_motors[i].Tension <= 5000 && GetCurled() == true)
                {
                    m_motors[i].JointsMode = JOINT_MODE.ANGLE;
                    m_motors[i].Tension = 10000;
                }
                else if (m_motors[i].Tension > 5000 && GetCurled() == false)
                {
                    m_motors[i].JointsMode = JOINT_MODE.ANGLE;
                    m_motors[i].Tension = 2500;
                }
                else if (m_motors[i].Tension <= 5000 && m_motors[i].JointsMode == JOINT_MODE.ANGLE)
                {
                    if (m_motors[i].Tension < 1300)
                    {
                        m_motors[i].JointsMode = JOINT_MODE.NONE;
                        m_motors[i].Tension = 1300;
                    }
                    else
                    {
                        m_motors[i].Tension -= gameTime.ElapsedMilli;
                    }
                }
            }
        }

        public void Init(AvatarHandler avatarHandler, Vector3 pos)
        {
            // Collects the new bodies in creation order, which becomes m_entities and fixes the
            // indices used by WriteProperties, ReadProperties and the primitive list: 0 lower
            // torso, 1-3 left leg and foot, 4-6 right leg and foot, 7 mid torso, 8 upper torso, 9
            // head, 10-11 left arm, 12-13 right arm.
            List<Entity> ents = new List<Entity>();
           
            m_motors = new List<BaseJointController>();

            Box b;

            // space is the cross-section of the limb boxes and headSize the head cube's edge, both
            // fixed rather than measured from the skeleton.
            float space = 0.4f;
            float headSize = 2.0f;


            // Each length is the absolute difference of two bone positions along one axis only: Y
            // for torso and legs, X for shoulder width, arms and hip offset. Each is the true
            // segment length only when the bone lies along that axis, for example vertical legs
            // and horizontal arms.
            float bodyUpperHeight = Math.Abs((
                        avatarHandler.GetBonePos(AvatarBone.Neck) -
                        avatarHandler.GetBonePos(AvatarBone.BackUpper)).Y);
            float bodyMidHeight = Math.Abs((
                        avatarHandler.GetBonePos(AvatarBone.BackUpper) -
                        avatarHandler.GetBonePos(AvatarBone.BackLower)).Y);

            float shoulderWidth = Math.Abs((
                    avatarHandler.GetBonePos(AvatarBone.ShoulderRight) -
                    avatarHandler.GetBonePos(AvatarBone.ShoulderLeft)).X);
            float armUpperHeight = Math.Abs((
                        avatarHandler.GetBonePos(AvatarBone.ShoulderLeft) -
                            avatarHandler.GetBonePos(AvatarBone.ElbowLeft)).X);
            float armLowerHeight = Math.Abs((
                        avatarHandler.GetBonePos(AvatarBone.ElbowLeft) -
                            avatarHandler.GetBonePos(AvatarBone.WristLeft)).X);

            float hipHeight = Math.Abs((
                    avatarHandler.GetBonePos(AvatarBone.BackLower) -
                    avatarHandler.GetBonePos(AvatarBone.HipLeft)).Y);
            float legUpperHeight = Math.Abs((
                        avatarHandler.GetBonePos(AvatarBone.HipLeft) -
                            avatarHandler.GetBonePos(AvatarBone.KneeLeft)).Y);
            float legLowerHeight = Math.Abs((
                        avatarHandler.GetBonePos(AvatarBone.KneeLeft) -
                            avatarHandler.GetBonePos(AvatarBone.AnkleLeft)).Y);

            float hipSize = Math.Abs((
                        avatarHandler.GetBonePos(AvatarBone.HipLeft) -
                            avatarHandler.GetBonePos(AvatarBone.BackLower)).X);

            // Vertical drop from BackUpper to the left shoulder; the arms are placed this far
            // above the bottom of the upper torso box.
            float neckHeight = Math.Abs((avatarHandler.GetBonePos(AvatarBone.BackUpper) -
                             avatarHandler.GetBonePos(AvatarBone.ShoulderLeft)).Y);

            // Example: legLowerHeight 2, legUpperHeight 2, hipHeight 1 gives 4.5.
            m_fDistToLowerTorso = legLowerHeight + legUpperHeight + hipHeight / 2;


            // Root body, the lower torso, centred on the spawn point. Boxes are 0.2 shorter than
            // their measured segment along its length, leaving about 0.1 at each end, and all have
            // mass 10.
            b = new Box(pos, shoulderWidth - 0.3f, hipHeight - 0.2f, shoulderWidth / 2, 10);

            m_world.Space.Add(b);
            ents.Add(b);


            Box jointParent = b;

            bodyLower = b;

            // Upper leg centred at -(hipHeight + legUpperHeight)/2, so its nominal top sits
            // exactly at the lower torso's nominal bottom, -hipHeight/2. With hipHeight 1 and
            // legUpperHeight 2, the centre is at -1.5 and the top at -0.5.
            b = new Box(pos + new Vector3(-hipSize, -(hipHeight + legUpperHeight) / 2, 0), space, legUpperHeight - 0.2f, space, 10);

            m_world.Space.Add(b);
            ents.Add(b);


            Box jointChild = b;

            leftLegUpper = b;

            // The two joint points sit 0.25 either side of that seam along Y; with hipHeight 1
            // they are at pos.Y - 0.25 and pos.Y - 0.75. Later joints follow the same pattern,
            // from the parent's centre plus half its length, ±0.25 (±0.075 at the ankles).
            Vector3 postop = (pos + new Vector3(-hipSize, -(hipHeight - 0.5f) / 2, 0));
            Vector3 posbot = (pos + new Vector3(-hipSize, -(hipHeight + 0.5f) / 2, 0));


            // Links parent and child boxes through the two points; 1300 is the same tension Update
            // falls back to when a joint goes to NONE.
            BaseJointController c = new BaseJointController(m_world, jointParent, jointChild, postop, posbot);
            c.Tension = 1300;
            m_motors.Add(c);



            // Lower leg stacked directly under the upper leg, offset by the sum of their half
            // lengths.
            b = new Box(b.Position + new Vector3(0, -(legUpperHeight + legLowerHeight) / 2, 0), space, legLowerHeight - 0.2f, space, 10);

            m_world.Space.Add(b);
            ents.Add(b);

            leftLegLower = b;


            // jointParent and jointChild are reused for each joint in the chain.
            jointParent = jointChild;

            jointChild = b;

            postop = (jointParent.Position + new Vector3(0, -(legUpperHeight - 0.5f) / 2, 0));
            posbot = (jointParent.Position + new Vector3(0, -(legUpperHeight + 0.5f) / 2, 0));


            c = new BaseJointController(m_world, jointParent, jointChild, postop, posbot);
            c.Tension = 1300;
            m_motors.Add(c);


            // Foot: a 0.3 x 0.3 x 0.6 box just below the lower leg, shifted 0.3 along -Z.
            b = new Box(b.Position + new Vector3(0, -(legLowerHeight+0.15f) / 2, -0.3f), 0.3f, 0.3f, 0.6f, 10);

            m_world.Space.Add(b);
            ents.Add(b);

            leftFoot = b;

            jointParent = jointChild;

            jointChild = b;

            postop = (jointParent.Position + new Vector3(0, -(legLowerHeight - 0.15f) / 2, 0));
            posbot = (jointParent.Position + new Vector3(0, -(legLowerHeight + 0.15f) / 2, 0));


            c = new BaseJointController(m_world, jointParent, jointChild, postop, posbot);
            c.Tension = 1300;
            m_motors.Add(c);


            // Right leg mirrors the left at +hipSize; its hip joint goes back to the lower torso,
            // fetched as ents[0].
            b = new Box(pos + new Vector3(hipSize, -(hipHeight + legUpperHeight) / 2, 0), space, legUpperHeight - 0.2f, space, 10);

            m_world.Space.Add(b);
            ents.Add(b);


            jointParent = (Box)ents[0];
            jointChild = b;

            rightLegUpper = b;


            postop = (pos + new Vector3(hipSize, -(hipHeight - 0.5f) / 2, 0));
            posbot = (pos + new Vector3(hipSize, -(hipHeight + 0.5f) / 2, 0));


            c = new BaseJointController(m_world, jointParent, jointChild, postop, posbot);
            c.Tension = 1300;
            m_motors.Add(c);



            
            b = new Box(b.Position + new Vector3(0, -(legUpperHeight + legLowerHeight) / 2, 0), space, legLowerHeight - 0.2f, space, 10);

            m_world.Space.Add(b);
            ents.Add(b);

            rightLegLower = b;


            jointParent = jointChild;

            jointChild = b;

            postop = (jointParent.Position + new Vector3(0, -(legUpperHeight - 0.5f) / 2, 0));
            posbot = (jointParent.Position + new Vector3(0, -(legUpperHeight + 0.5f) / 2, 0));


            c = new BaseJointController(m_world, jointParent, jointChild, postop, posbot);
            c.Tension = 1300;
            m_motors.Add(c);


            b = new Box(b.Position + new Vector3(0, -(legLowerHeight + 0.15f) / 2, -0.3f), 0.3f, 0.3f, 0.6f, 10);

            m_world.Space.Add(b);
            ents.Add(b);

            jointParent = jointChild;

            jointChild = b;

            postop = (jointParent.Position + new Vector3(0, -(legLowerHeight - 0.15f) / 2, 0));
            posbot = (jointParent.Position + new Vector3(0, -(legLowerHeight + 0.15f) / 2, 0));


            c = new BaseJointController(m_world, jointParent, jointChild, postop, posbot);
            c.Tension = 1300;
            rightFoot = b;

            m_motors.Add(c);


           
            
            
            //torso

            b = new Box(pos + new Vector3(0, (hipHeight+bodyMidHeight)/2, 0), shoulderWidth - 0.3f, bodyMidHeight - 0.2f, shoulderWidth / 2, 10);

            m_world.Space.Add(b);
            ents.Add(b);

            bodyMid = b;

            // Mid torso hangs off the lower torso (ents[0]), with its joint points straddling the
            // lower torso's top face at +hipHeight/2 ± 0.25.
            jointParent = (Box)ents[0];
            jointChild = b;

            postop = (pos + new Vector3(0, (hipHeight - 0.5f) / 2, 0));
            posbot = (pos + new Vector3(0, (hipHeight + 0.5f) / 2, 0));

            c = new BaseJointController(m_world, jointParent, jointChild, postop, posbot);
            c.Tension = 1300;
            m_motors.Add(c);




            // Upper torso stacked above the mid torso; its centre is kept in upperTorsoPos because
            // the head and arm positions are measured from it.
            b = new Box(b.Position + new Vector3(0, (bodyUpperHeight+bodyMidHeight) / 2, 0), shoulderWidth - 0.3f, bodyUpperHeight - 0.2f, shoulderWidth / 2, 10);

            m_world.Space.Add(b);
            ents.Add(b);

            Vector3 upperTorsoPos = b.Position;

            bodyUpper = b;

            jointParent = jointChild;

            jointChild = b;

            postop = (jointParent.Position + new Vector3(0, (bodyMidHeight - 0.5f) / 2, 0));
            posbot = (jointParent.Position + new Vector3(0, (bodyMidHeight + 0.5f) / 2, 0));

            c = new BaseJointController(m_world, jointParent, jointChild, postop, posbot);
            c.Tension = 1300;
            m_motors.Add(c);


            // Head cube centred half the upper torso plus half the head, plus 0.2, above the upper
            // torso centre; its joint points straddle the torso's top face.
            b = new Box(upperTorsoPos + new Vector3(0, bodyUpperHeight / 2 + headSize /2 + 0.2f, 0), headSize, headSize, headSize, 10);

            m_world.Space.Add(b);
            ents.Add(b);

            head = b;

            jointParent = jointChild;

            jointChild = b;

            postop = (upperTorsoPos + new Vector3(0, (bodyUpperHeight - 0.5f) / 2, 0));
            posbot = (upperTorsoPos + new Vector3(0, (bodyUpperHeight + 0.5f) / 2, 0));

            c = new BaseJointController(m_world, jointParent, jointChild, postop, posbot);
            c.Tension = 1300;
            m_motors.Add(c);




            
            //arms

            Box torsoUpper = jointParent;
            
            // Left upper arm lies along X with its inner end at -shoulderWidth/2 from the upper
            // torso centre; its joint parent is still the upper torso, which jointParent was last
            // set to before the head joint.
            b = new Box(upperTorsoPos + new Vector3(-(shoulderWidth + armUpperHeight) / 2, -bodyUpperHeight / 2 + neckHeight, 0), armUpperHeight - 0.2f, space, space, 10);

            m_world.Space.Add(b);
            ents.Add(b);

            leftArmUpper = b;

            jointChild = b;

            postop = (upperTorsoPos + new Vector3(-(shoulderWidth - 0.5f) / 2, -bodyUpperHeight / 2 + neckHeight, 0));
            posbot = (upperTorsoPos + new Vector3(-(shoulderWidth + 0.5f) / 2, -bodyUpperHeight / 2 + neckHeight, 0));

            c = new BaseJointController(m_world, jointParent, jointChild, postop, posbot);
            c.Tension = 1300;
            m_motors.Add(c);


            // Lower arm continues outward along -X by the two half lengths.
            b = new Box(b.Position + new Vector3(-(armUpperHeight + armLowerHeight) / 2, 0, 0), armLowerHeight - 0.2f, space, space, 10);

            m_world.Space.Add(b);
            ents.Add(b);

            leftArmLower = b;


            jointParent = jointChild;

            jointChild = b;

            postop = (jointParent.Position + new Vector3(-(armUpperHeight - 0.5f) / 2, 0, 0));
            posbot = (jointParent.Position + new Vector3(-(armUpperHeight + 0.5f) / 2, 0, 0));


            c = new BaseJointController(m_world, jointParent, jointChild, postop, posbot);
            c.Tension = 1300;
            m_motors.Add(c);


            //other

            b = new Box(upperTorsoPos + new Vector3((shoulderWidth + armUpperHeight) / 2, -bodyUpperHeight / 2 + neckHeight, 0), armUpperHeight - 0.2f, space, space, 10);

            m_world.Space.Add(b);
            ents.Add(b);


            // The right arm attaches to the upper torso, saved in torsoUpper.
            jointParent = torsoUpper;
            jointChild = b;

            rightArmUpper = b;

            // Shoulder joint points mirror the left ones on +X.
            postop = (upperTorsoPos + new Vector3((shoulderWidth - 0.5f) / 2, -bodyUpperHeight / 2 + neckHeight, 0));
            posbot = (upperTorsoPos + new Vector3((shoulderWidth + 0.5f) / 2, -bodyUpperHeight / 2 + neckHeight, 0));

            c = new BaseJointController(m_world, jointParent, jointChild, postop, posbot);
            m_motors.Add(c);



            // Right lower arm continues outward along +X.
            b = new Box(b.Position + new Vector3((armUpperHeight + armLowerHeight) / 2, 0, 0), armLowerHeight - 0.2f, space, space, 10);

            m_world.Space.Add(b);
            ents.Add(b);

            rightArmLower = b;


            jointParent = jointChild;

            jointChild = b;

            postop = (jointParent.Position + new Vector3((armUpperHeight - 0.5f) / 2, 0, 0));
            posbot = (jointParent.Position + new Vector3((armUpperHeight + 0.5f) / 2, 0, 0));


            c = new BaseJointController(m_world, jointParent, jointChild, postop, posbot);
            c.Tension = 1300;
            m_motors.Add(c);



            // The placeholder box, if the constructor made one, leaves the space and the drawer.
            foreach (Entity old in m_entities)
            {
                m_world.Space.Remove(old);
                m_world.Game.ModelDrawer.Remove(old);
            }
            // From here m_entities holds only the ragdoll bodies, in Init's creation order.
            m_entities = ents;

            foreach (Entity entt in m_entities)
            {
                // Bodies tagged "noDisplayObject" skip the model drawer and have the tag cleared;
                // a body with a null Tag fails the match and is added.
                if ((string)entt.Tag != "noDisplayObject")
                {
                    m_world.Game.ModelDrawer.Add(entt);
                }
                else
                {
                    entt.Tag = null;
                }

                Game1 game = m_world.Game;

                // Each solver updateable attached to the body gets a drawing in the constraint
                // drawer, shown only while that updateable is active.
                foreach (var updateable in entt.SolverUpdateables)
                {
                    var attachedDisplayObject = game.ConstraintDrawer.Add(updateable);
                    if (attachedDisplayObject != null)
                    {
                        attachedDisplayObject.IsDrawing = updateable.IsActive;
                    }
                }
            }


            // Rebuilt so primitive i matches entity i; every entity built here is a Box, so all 14
            // are cubes.
            m_primitives = new List<Primitives3D.GeometricPrimitive>();

            for (int i = 0; i < m_entities.Count; i++)//rendering object must correspond with the object list in ShapeController
            {
                if (m_entities[i] is Box)
                {
                    m_primitives.Add(new Primitives3D.CubePrimitive(m_world.Game.GraphicsDevice));

                }
                else if (m_entities[i] is Sphere)
                {
                    m_primitives.Add(new Primitives3D.SpherePrimitive(m_world.Game.GraphicsDevice));
                }
            }


            // Button-A actions go on motors 0, 1, 3, 4 (hips and knees), 6-8 (torso and neck) and
            // 9-12 (shoulders and elbows); the ankle motors 2 and 5 get none. Both legs get the
            // same vectors, while the arms get mirrored ones, such as (0.3,0,1.2) and
            // (-0.3,0,-1.2) for the two shoulders.
            m_motors[0].AddControllerAction(this, CONTROL_TYPES.A, Vector3.Zero, new Vector3(0, 0, -1.2f));
            m_motors[1].AddControllerAction(this, CONTROL_TYPES.A, Vector3.Zero, new Vector3(0, 0, 1.5f));
            m_motors[3].AddControllerAction(this, CONTROL_TYPES.A, Vector3.Zero, new Vector3(0, 0, -1.2f));
            m_motors[4].AddControllerAction(this, CONTROL_TYPES.A, Vector3.Zero, new Vector3(0, 0, 1.5f));
            m_motors[6].AddControllerAction(this, CONTROL_TYPES.A, Vector3.Zero, new Vector3(0, 0, 1));
            m_motors[7].AddControllerAction(this, CONTROL_TYPES.A, Vector3.Zero, new Vector3(0, 0, 1));
            m_motors[8].AddControllerAction(this, CONTROL_TYPES.A, Vector3.Zero, new Vector3(0, 0, 1));
            m_motors[9].AddControllerAction(this, CONTROL_TYPES.A, Vector3.Zero, new Vector3(0.3f, 0,1.2f));
            m_motors[10].AddControllerAction(this, CONTROL_TYPES.A, Vector3.Zero, new Vector3(0, 0,1.2f));
            m_motors[11].AddControllerAction(this, CONTROL_TYPES.A, Vector3.Zero, new Vector3(-0.3f, 0, -1.2f));
            m_motors[12].AddControllerAction(this, CONTROL_TYPES.A, Vector3.Zero, new Vector3(0, 0, -1.2f));
            {
                // Each limit caps twist between a pair of boxes about the given axis: ±0.5 for
                // torso, arm and leg joints and ±2.0 for the head, about Y for torso, head and
                // legs and about X for the arms, the axis each segment lies along.
                TwistLimit l = new TwistLimit(bodyUpper, bodyMid, new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
                m_world.Space.Add(l);

                l = new TwistLimit(bodyMid, bodyLower, new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
                m_world.Space.Add(l);

                l = new TwistLimit(bodyUpper, head, new Vector3(0, 1, 0), new Vector3(0, 1, 0), -2.0f, 2.0f);
                m_world.Space.Add(l);

                l = new TwistLimit(leftArmUpper, leftArmLower, new Vector3(1, 0, 0), new Vector3(1, 0, 0), -0.5f, 0.5f);
                m_world.Space.Add(l);

                l = new TwistLimit(bodyUpper, leftArmUpper, new Vector3(1, 0, 0), new Vector3(1, 0, 0), -0.5f, 0.5f);
                m_world.Space.Add(l);

                l = new TwistLimit(rightArmUpper, rightArmLower, new Vector3(1, 0, 0), new Vector3(1, 0, 0), -0.5f, 0.5f);
                m_world.Space.Add(l);

                l = new TwistLimit(bodyUpper, rightArmUpper, new Vector3(1, 0, 0), new Vector3(1, 0, 0), -0.5f, 0.5f);
                m_world.Space.Add(l);



                l = new TwistLimit(leftFoot, leftLegLower, new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
                m_world.Space.Add(l);

                l = new TwistLimit(leftLegUpper, leftLegLower, new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
                m_world.Space.Add(l);

                l = new TwistLimit(bodyLower, leftLegUpper, new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
                m_world.Space.Add(l);

                l = new TwistLimit(rightFoot, rightLegLower, new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
                m_world.Space.Add(l);

                l = new TwistLimit(rightLegUpper, rightLegLower, new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
                m_world.Space.Add(l);

                l = new TwistLimit(bodyLower, rightLegUpper, new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
                m_world.Space.Add(l);


                // Every motor starts in ANGLE mode and is bound to this doll's player index.
                for (int i = 0; i < m_motors.Count; ++i)
                {
                    m_motors[i].JointsMode = Controllers.JOINT_MODE.ANGLE;
                    m_motors[i].Controller = m_playerIndex;
                }
            }
        }

        /// <summary>
        /// After flipping the Left and Forward axes of both matrices, forms m2 multiplied by the
        /// inverse of m1 and widens it to a 4x4 matrix. Draw uses it to turn two absolute body
        /// orientations into one joint rotation.
        /// </summary>
        public Matrix AngleBetween(Matrix3X3 m1, Matrix3X3 m2)
        {
            m1.Left = -m1.Left;
            m2.Left = -m2.Left;

            m1.Forward = -m1.Forward;
            m2.Forward = -m2.Forward;

            Matrix3X3.Invert(ref m1, out m1);
            m1 = m2 * m1;
            return Matrix3X3.ToMatrix4X4(m1);
        }


        //render
        public override void Draw(TimeTracker gameTime)
        {
            // Nothing is drawn here while only the placeholder exists.
            if (m_bLoaded == true)
            {
                // The lower torso's orientation serves as the avatar's world rotation.
                Matrix worldMat = Matrix3X3.ToMatrix4X4(m_entities[0].OrientationMatrix);

                // Each argument is one joint's rotation, child relative to parent, in the order
                // SetRotations takes them, with Identity in two slots. The root position is the
                // lower torso centre moved m_fDistToLowerTorso along the lower torso's down axis.
                m_avatarHandler.SetRotations(AngleBetween(leftLegLower.OrientationMatrix, this.leftFoot.OrientationMatrix),
                                             AngleBetween(rightLegLower.OrientationMatrix, this.rightFoot.OrientationMatrix),
                                             AngleBetween(leftLegUpper.OrientationMatrix, this.leftLegLower.OrientationMatrix),
                                             AngleBetween(rightLegUpper.OrientationMatrix, this.rightLegLower.OrientationMatrix),
                                             AngleBetween(bodyLower.OrientationMatrix, this.leftLegUpper.OrientationMatrix),
                                             AngleBetween(bodyLower.OrientationMatrix, this.rightLegUpper.OrientationMatrix),
                                             AngleBetween(bodyUpper.OrientationMatrix, this.leftArmUpper.OrientationMatrix),
                                             AngleBetween(bodyUpper.OrientationMatrix, this.rightArmUpper.OrientationMatrix),
                                             AngleBetween(leftArmUpper.OrientationMatrix, this.leftArmLower.OrientationMatrix),
                                             AngleBetween(rightArmUpper.OrientationMatrix, this.rightArmLower.OrientationMatrix),
                                             Matrix.Identity, Matrix.Identity, 
                                             AngleBetween(bodyUpper.OrientationMatrix, this.head.OrientationMatrix),
                                             AngleBetween(bodyLower.OrientationMatrix, this.bodyMid.OrientationMatrix),
                                             AngleBetween(bodyMid.OrientationMatrix, this.bodyUpper.OrientationMatrix),
                                             m_entities[0].Position + worldMat.Down*m_fDistToLowerTorso, 0, 1, worldMat);
                m_avatarHandler.Draw(m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix);
            }
          
        }

        /// <summary>
        /// Lower torso after Init, the placeholder box before it.
        /// </summary>
        public override Entity GetDefaultPart()
        {
            return m_entities[0];
        }

        /// <summary>
        /// Ray from the lower torso centre toward the upper torso centre; the returned value is the
        /// distance between them, the length that spans the torso.
        /// </summary>
        public float GetCoreRay(out Ray ray)
        {
            Vector3 diff = this.bodyUpper.Position - this.bodyLower.Position;
            ray.Position = this.bodyLower.Position;
            ray.Direction = Vector3.Normalize(diff);
            return diff.Length();
        }

        /// <summary>
        /// Plain mean of all entities' linear velocities; the constructor always leaves at least
        /// one entity in the list, so the divisor is not zero.
        /// </summary>
        public Vector3 GetAverageVel()
        {
            Vector3 avg = new Vector3();
            for(int i = 0; i < m_entities.Count; ++i)
            {
                avg += m_entities[i].LinearVelocity;
            }
            avg /= m_entities.Count;
            return avg;
        }

        /// <summary>
        /// Only the three torso boxes receive impulses, each scaled by m_entities.Count / 3, so the
        /// total equals f per entity: with 14 entities, each torso box gets 14/3 times f and
        /// together they get 14 times f. Before Init the torso fields are null, nothing matches,
        /// and no impulse is applied.
        /// </summary>
        public void AddDownwardImpulse(float f)
        {
            for (int i = 0; i < m_entities.Count; ++i)
            {
                if (m_entities[i] == this.bodyLower ||
                    m_entities[i] == this.bodyMid ||
                    m_entities[i] == this.bodyUpper)
                {
                    float amt = m_entities.Count/3.0f;
                    m_entities[i].ApplyImpulse(m_entities[i].Position, Vector3.Down * f * amt);
                }
            }
        }

        public void ApplyHorizFriction(TimeTracker gameTime)
        {
        }

        /// <summary>
        /// Each entity except the lower torso gains force/(n+3), and the mid torso gains another
        /// 3/(n+3) on top. With n = 14, twelve boxes get 1/17, the mid torso 4/17 and the lower
        /// torso nothing, 16/17 of force in total. Requires Init to have set bodyMid.
        /// </summary>
        public void ApplyDirectionalVelocity(Vector3 force)
        {
            for (int i = 0; i < m_entities.Count; ++i)
            {
                if (m_entities[i] != this.bodyLower)
                {
                    m_entities[i].LinearVelocity += force * (1.0f / (this.m_entities.Count + 3));
                }
            }
            bodyMid.LinearVelocity += force * (3.0f / (this.m_entities.Count + 3));

        }

        /// <summary>
        /// Matches by reference against each body's collision information.
        /// </summary>
        public bool HasCollidable(BEPUphysics.Collidables.Collidable c)
        {
            for (int i = 0; i < this.m_entities.Count; ++i)
            {
                if (c == m_entities[i].CollisionInformation)
                    return true;
            }
            return false;
        }
    }
}
