using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Avatar
{
    /// <summary>
    /// One player's avatar: loads it, poses it from per-joint rotations and draws it. AvatarDoll
    /// sizes its physics boxes from GetBonePos and poses the avatar from those boxes each frame;
    /// the lobby screens pose it directly.
    /// </summary>
    public class AvatarHandler
    {
        /// <summary>
        /// Model units per metre of avatar. Callers treat an avatar as Height * 3 tall at scale 1,
        /// which gives the ragdoll an upper leg of about 1.2.
        /// </summary>
        const float MODEL_SCALE = 3;

        AvatarDescription m_description;
        AvatarRenderer m_renderer;

        /// <summary>
        /// Each bone's transform relative to its parent, as set by the last SetRotations.
        /// </summary>
        Matrix[] m_bones;

        /// <summary>
        /// Loads the avatar of a gamer in the network session.
        /// </summary>
        public AvatarHandler(NetworkGamer gamer)
            : this(AvatarDescription.GetFromGamer(gamer))
        {
        }

        /// <summary>
        /// Loads the avatar of the profile signed in on that controller, or a random one when
        /// nobody is.
        /// </summary>
        public AvatarHandler(int controllerIndex)
            : this(DescriptionFor(controllerIndex))
        {
        }

        AvatarHandler(AvatarDescription description)
        {
            m_description = description;
            m_renderer = new AvatarRenderer(description);
            m_bones = new Matrix[m_renderer.BindPose.Count];
            m_renderer.BindPose.CopyTo(m_bones, 0);
        }

        static AvatarDescription DescriptionFor(int controllerIndex)
        {
            PlayerIndex playerIndex = ControlManager.GetPlayerIndex(controllerIndex);
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == playerIndex)
                {
                    return AvatarDescription.GetFromGamer(gamer);
                }
            }
            return AvatarDescription.CreateRandom();
        }

        /// <summary>
        /// True once the avatar has loaded. The avatar system here loads at once, so this is true
        /// from construction.
        /// </summary>
        public bool IsReady
        {
            get { return m_renderer != null; }
        }

        /// <summary>
        /// Called every frame, twice during a match. The avatar here has nothing to load later and
        /// no animation of its own, so there is nothing to advance.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// Where the bone's joint sits in the T-pose, in model space at scale 1: Y up, the avatar's
        /// left toward +X, the origin between the ankles.
        /// </summary>
        public Vector3 GetBonePos(AvatarBone bone)
        {
            Matrix transform = Matrix.Identity;
            for (int i = (int)bone; i >= 0; i = m_renderer.ParentBones[i])
            {
                transform *= m_renderer.BindPose[i];
            }
            return transform.Translation * MODEL_SCALE;
        }

        /// <summary>
        /// Poses the avatar for the next Draw. Each rotation turns that joint's bone (and all below
        /// it) relative to its parent, in the avatar's model axes; Identity leaves the T-pose.
        /// The avatar stands with its ankles at position, turned by root and scaled by scale. The
        /// ragdoll faces -Z while the model faces +Z, so the model is given a half turn about Y
        /// first; AvatarDoll's AngleBetween turns the joint rotations by the same half turn.
        /// </summary>
        /// <param name="a">Always 0 from the callers; not used.</param>
        public void SetRotations(Matrix ankleLeft, Matrix ankleRight, Matrix kneeLeft, Matrix kneeRight,
                                 Matrix hipLeft, Matrix hipRight, Matrix shoulderLeft, Matrix shoulderRight,
                                 Matrix elbowLeft, Matrix elbowRight, Matrix wristLeft, Matrix wristRight,
                                 Matrix neck, Matrix backLower, Matrix backUpper,
                                 Vector3 position, float a, float scale, Matrix root)
        {
            Pose(AvatarBone.AnkleLeft, ankleLeft);
            Pose(AvatarBone.AnkleRight, ankleRight);
            Pose(AvatarBone.KneeLeft, kneeLeft);
            Pose(AvatarBone.KneeRight, kneeRight);
            Pose(AvatarBone.HipLeft, hipLeft);
            Pose(AvatarBone.HipRight, hipRight);
            Pose(AvatarBone.ShoulderLeft, shoulderLeft);
            Pose(AvatarBone.ShoulderRight, shoulderRight);
            Pose(AvatarBone.ElbowLeft, elbowLeft);
            Pose(AvatarBone.ElbowRight, elbowRight);
            Pose(AvatarBone.WristLeft, wristLeft);
            Pose(AvatarBone.WristRight, wristRight);
            Pose(AvatarBone.Neck, neck);
            Pose(AvatarBone.BackLower, backLower);
            Pose(AvatarBone.BackUpper, backUpper);

            m_renderer.World = Matrix.CreateScale(scale * MODEL_SCALE) * Matrix.CreateRotationY(MathHelper.Pi) *
                               root * Matrix.CreateTranslation(position);
        }

        void Pose(AvatarBone bone, Matrix rotation)
        {
            m_bones[(int)bone] = rotation * m_renderer.BindPose[(int)bone];
        }

        /// <summary>
        /// Draws the avatar in the pose of the last SetRotations.
        /// </summary>
        public void Draw(Matrix view, Matrix projection)
        {
            m_renderer.View = view;
            m_renderer.Projection = projection;
            m_renderer.Draw(m_bones);
        }

        public AvatarDescription GetDescription()
        {
            return m_description;
        }

        public bool IsMale()
        {
            return m_description.BodyType == AvatarBodyType.Male;
        }

        /// <summary>
        /// Would pull a random face. The avatars here have no face (the head is one box), so there
        /// is no expression to change.
        /// </summary>
        public void RandomizeExpression()
        {
        }
    }
}
