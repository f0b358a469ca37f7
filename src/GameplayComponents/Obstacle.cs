/*
 * Wraps a physics entity so it can be switched in and out of a space and registered as a drawn
 * shape instance. Enabled adds the entity to the space when turned on and removes it when turned
 * off, acting only when the value actually changes, so repeated sets do nothing. AddToHandler
 * passes the entity's current world transform to the instance handler.
 */
using System.Collections.Generic;
using Renderer3D;
using BEPUphysicsDrawer.Models;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Settings;
namespace GameplayComponents
{
    public class Obstacle
    {
        ShapeInstanceHandler m_instanceHandler;
        private Entity m_ent;
        private bool m_enabled = false;
        private ISpace m_space;

        static int quickCounter;

        public Obstacle(ShapeInstanceHandler instanceHandler, Entity e,ISpace space)
        {
            m_ent = e;
            m_space = space;
            m_instanceHandler = instanceHandler;
            m_enabled = false;

            quickCounter++;

            // Every twentieth construction, counted across all instances by the static counter,
            // sets the loading flag and runs a network update, but only when networked; the 20th
            // and 40th obstacles do this, the 21st does not.
            if (quickCounter % 20 == 0)
            {
                if (NetworkHandler.IsNetworked)
                {
                    NetworkHandler.IsLoading = true;
                    NetworkHandler.Update(false);
                }
            }
        }
        public ShapeInstanceHandler InstanceHandler
        {
            get { return m_instanceHandler; }
        }
        public float Height
        {
            get { return m_ent.Position.Y; }
        }
        public bool Enabled
        {
            get { return m_enabled; }
            set 
            {
                if (value != m_enabled)
                {
                    m_enabled = value;
                    if (m_enabled) m_space.Add(m_ent);
                    else m_space.Remove(m_ent);
                }
            }
        }

        public void AddToHandler()
        {
            m_instanceHandler.AddRegisteredShape(m_ent.WorldTransform);
        }
    }

}
