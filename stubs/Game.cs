// Stand-in for the game's own classes: a plain stand-in with only the fields and methods that the
// plug-in reads or patches, each in its plainest form. The patched methods keep the names and
// parameter names that the patches bind to.
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class Ship : MonoBehaviour { }

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    // Set by the host's part.
    public bool m_intro;
    public Ship m_controlledShip;

    public bool InIntro() => m_intro;
    public Ship GetControlledShip() => m_controlledShip;

    /// <summary>The player's position, which is also the eye the camera looks from.</summary>
    public Vector3 GetCenterPoint() => transform.position;
}

public class GameCamera : MonoBehaviour
{
    /// <summary>The distance the player's zoom asks for.</summary>
    public float m_distance = 4f;

    /// <summary>The point m_distance behind the player's eye along the camera's view, after collision.</summary>
    public void GetCameraPosition(float dt, out Vector3 pos, out Quaternion rot)
    {
        var eye = Player.m_localPlayer != null ? Player.m_localPlayer.GetCenterPoint() : Vector3.zero;
        var end = eye - transform.forward * m_distance;
        CollideRay2(eye, eye, ref end);
        pos = end;
        rot = transform.rotation;
    }

    /// <summary>Casts from the offset eye toward end and, on a hit, pulls end in to the hit point.</summary>
    private void CollideRay2(Vector3 eyePos, Vector3 offsetedEyePos, ref Vector3 end)
    {
        var ray = end - offsetedEyePos;
        if (Physics.Raycast(offsetedEyePos, ray, out var hit, ray.magnitude, 0))
            end = hit.point;
    }
}

public class CameraEffects : MonoBehaviour
{
    public bool m_dofAutoFocus = true;
    public float m_dofMaxDistance = 100f;
    public float m_dofMinDistance = 2f;
    public float m_dofMinDistanceShip = 50f;
    public int m_dofRayMask;
    public bool m_forceDof;

    private DepthOfField m_dof;

    private void Awake()
    {
        m_dof = GetComponent<DepthOfField>();
    }

    /// <summary>The game's own focus update: the focal length jumps to what the camera looks at.</summary>
    private void UpdateDOF()
    {
        if (m_dof == null || !m_dof.enabled || !m_dofAutoFocus)
            return;
        m_dof.focalLength = Physics.Raycast(transform.position, transform.forward, out var hit, m_dofMaxDistance, m_dofRayMask)
            ? hit.distance
            : m_dofMaxDistance;
    }

    public void SetDof(bool enabled)
    {
        if (m_dof != null)
            m_dof.enabled = enabled || m_forceDof;
    }
}
