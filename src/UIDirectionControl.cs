/*
 * Keeps a UI element at a fixed world rotation, taken from its parent's local rotation at start,
 * however the parent turns later.
 */
using UnityEngine;

public class UIDirectionControl : MonoBehaviour
{
    private Quaternion m_RelativeRotation;
    public bool m_UseRelativeRotation = true;

    void Start()
    {
        m_RelativeRotation = transform.parent.localRotation;
    }

    void Update()
    {
        if (m_UseRelativeRotation)
        {
            transform.rotation = m_RelativeRotation;
        }
    }
}
