// Stand-in for the kinematic character controller (KinematicCharacterController): only the flag
// the plug-in sets; the game's motor stand-in does the moving.
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public bool MustUnground;
    }
}
