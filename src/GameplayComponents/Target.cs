/*
 * Models a collectible target as a kinematic cylinder in the physics world. Its score value picks
 * a tier that is folded into its render transform, and the first contact from the player's avatar
 * disables it. InSpace adds the body to the space or removes it on demand. AddToHandler queues its
 * scaled transform on a shared instance renderer.
 */
namespace GameplayComponents
{
    using AvatarFreeFall;
    using BEPUphysics;
    using BEPUphysics.BroadPhaseSystems;
    using BEPUphysics.Collidables;
    using BEPUphysics.Collidables.Events;
    using BEPUphysics.Collidables.MobileCollidables;
    using BEPUphysics.CollisionRuleManagement;
    using BEPUphysics.Entities;
    using BEPUphysics.Entities.Prefabs;
    using BEPUphysics.NarrowPhaseSystems.Pairs;
    using Microsoft.Xna.Framework;
    using Primitives3D;
    using Menu;
    using Renderer;
    using Renderer3D;
    using Shapes;

    public class Target
    {
        private float m_pitch;
        #region refactor
        private World m_sim;
        private AvatarDoll m_playerRep;

        private bool m_bEnabled;

        private Cylinder m_obj;

        private ShapeInstanceHandler m_instanceHandler;
        private ISpace m_space;
        private bool m_bInSpace;
        #endregion

        #region Performance flags

        /// <summary>
        /// Counts Target constructions across all instances and drives the periodic network update
        /// in the constructor.
        /// </summary>
        static int quickCounter = 0;
        #endregion

        /// <summary>
        /// A zero matrix except M44, which holds the tier index 0–3. AddToHandler adds it to the
        /// world transform.
        /// </summary>
        private Matrix m_modMatrix;

        private float m_iScoreVal;




        /// <summary>
        /// The cylinder is kinematic and starts outside the physics space until setting InSpace adds it.
        /// </summary>
        public Target(World sim, ShapeInstanceHandler instanceHandler, Vector3 pos, float pitch, float scoreVal, float size)
        {
            m_instanceHandler = instanceHandler;
            // BEPU's Cylinder takes height before radius, so this body has height 1 and radius
            // size.
            m_obj = new Cylinder(pos, 1.0f, size);
            
            
            m_sim = sim;
            m_pitch = pitch;
            m_obj.BecomeKinematic();
            m_bEnabled = true;

            ScoreVal = scoreVal;

            m_space = m_sim.Space;

            quickCounter++;
            // Every 20th construction, when networked, marks loading and pumps the network
            // handler, so the network keeps being serviced while a batch of targets is built.
            if (quickCounter % 20 == 0 && NetworkHandler.IsNetworked)
            {
                NetworkHandler.IsLoading = true;
                NetworkHandler.Update(false);
            }
        }
        public float ScoreVal
        {
            get { return m_iScoreVal; }
            set
            {
                m_iScoreVal = value;
                m_modMatrix = new Matrix();
                // Tiers use inclusive upper bounds: up to 10 gives 0, up to 25 gives 1, up to 50
                // gives 2, and above 50 gives 3. A score of 30 lands in tier 2.
                if (m_iScoreVal <= 10)
                {
                    m_modMatrix.M44 = 0; //bronze
                }
                else if (m_iScoreVal <= 25)
                {
                    m_modMatrix.M44 = 1; //silver
                }
                else if (m_iScoreVal <= 50)
                {
                    m_modMatrix.M44 = 2; //gold
                }
                else
                {
                    m_modMatrix.M44 = 3; //platinum
                }
            }
        }
        public Color ScoreColor
        {
            get
            {
                return new Color(255, 255, 255, 100);
            }
        }

        public void SetCollisionActivator(AvatarDoll playerRep)
        {
            m_playerRep = playerRep;
            // NoSolver keeps collision detection and events but produces no contact response.
            m_obj.CollisionInformation.CollisionRules.Personal = CollisionRule.NoSolver; //Does not respond to other objects, they simply pass through.
            // The handler is attached here, so a target whose activator is never set never becomes
            // disabled by contact.
            m_obj.CollisionInformation.Events.InitialCollisionDetected += OnTargetCollideEvent;
        }

        private void OnTargetCollideEvent(EntityCollidable sender, Collidable other, CollidablePairHandler collisionPair)
        {
            if (m_bEnabled)
            {
                // Only the player's own collidables count. Once cleared, Enabled stays false,
                // since nothing in this class sets it back.
                if (m_playerRep.HasCollidable(other))
                {
                    m_bEnabled = false;
                }
            }
        }

        public Vector3 Position
        {
            get
            {
                return m_obj.Position;
            }
        }
        /// <summary>
        /// Control for when the target is in range of the player
        /// </summary>
        public bool Enabled
        {
            get
            {
                return m_bEnabled;
            }
        }
        public bool InSpace
        {
            get { return m_bInSpace; }
            set
            {
                // Acting only on a change keeps the cylinder from being added to the space twice
                // or removed twice.
                if (value != m_bInSpace)
                {
                    m_bInSpace = value;
                    if (m_bInSpace)
                    {
                        m_space.Add(m_obj);
                    }
                    else
                    {
                        m_space.Remove(m_obj);
                    }
                }
            }
        }
        public float Pitch
        {
            get
            {
                return m_pitch;
            }
        }
        public ShapeInstanceHandler InstanceHandler
        {
            get
            {
                return m_instanceHandler;
            }
        }

        public void AddToHandler()
        {            
            // Scale (2r, h, 2r) sizes the drawn shape to the cylinder and the world transform
            // places it. Adding m_modMatrix raises M44 by the tier index, for example from 1 to 3
            // for gold.
            m_instanceHandler.AddRegisteredShape(Matrix.CreateScale(m_obj.Radius * 2, m_obj.Height, 2 * m_obj.Radius) * m_obj.WorldTransform + m_modMatrix);
        }
        public float Height
        {
            get
            {
                return m_obj.Position.Y;
            }
        }

    } // Target
	
} // GameplayComponents
