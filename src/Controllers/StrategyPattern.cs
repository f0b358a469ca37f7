/*
 * Declares a three-member JOINT_MODE enum and CONTROL_TYPES, one member per pad input; MAX_TYPE is
 * last, so its value 18 equals the number of inputs before it.
 */
using Microsoft.Xna.Framework.Input;
using BEPUphysics.CollisionTests;

using BEPUphysics.Character;
using AvatarFreeFall;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints;
using BEPUphysics.Constraints.TwoEntity.JointLimits;
using BEPUphysics.Constraints.TwoEntity.Joints;

namespace Controllers
{
    public enum JOINT_MODE { NONE, ANGLE, SPIN };

    public enum CONTROL_TYPES
    {
        LS_UP, LS_DOWN, LS_LEFT, LS_RIGHT,
        RS_UP, RS_DOWN, RS_LEFT, RS_RIGHT,
        X, Y, A, B,
        LT, RT,
        LB, RB,
        LS, RS,
        MAX_TYPE
    };
}
