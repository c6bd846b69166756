// Stand-in for the game's Marrow rig (Il2CppSLZ.Marrow): the parts of the player's rig that the mod
// reads, as plain components whose values the host sets.
using UnityEngine;

namespace Il2CppSLZ.Marrow;

public class RigManager : MonoBehaviour
{
    public ControllerRig ControllerRig { get; set; }
    public PhysicsRig physicsRig;
}

public class ControllerRig : MonoBehaviour
{
    public Transform m_head;
    public BaseController rightController;
    public bool IsPaused { get; set; }
}

public class OpenControllerRig : ControllerRig
{
    public TrackedState _contRtState;

    public enum TrackedState { Tracked, OutOfRange }
}

public class BaseController : MonoBehaviour
{
    /// <summary>The trigger's travel from 0 to 1, set by the host.</summary>
    public float trigger;
    public float GetPrimaryInteractionButtonAxis() => trigger;
}

public class PhysicsRig : MonoBehaviour
{
    public Hand rightHand;
}

public class Hand : MonoBehaviour
{
    public GameObject m_CurrentAttachedGO;
}
