/*
 * Shows the light's glint sprite only in night mode, and only while nothing blocks the view from
 * the main camera to the sprite.
 */
using UnityEngine;

public class StarLightEffect : MonoBehaviour
{
#pragma warning disable 0649

    [SerializeField]
    Collider m_lightCollider;

    [SerializeField]
    SpriteRenderer m_starLightSprite;

#pragma warning restore 0649

    Transform _mainCameraTransform;
    Ray _ray;
    RaycastHit _hit;

    void Awake()
    {
        _mainCameraTransform = Camera.main.transform;
    }

    void Start()
    {
        // Night mode is read once here; otherwise the component stays disabled, and OnDisable
        // hides the sprite.
        enabled = Zalnorel.Global.PC.objMontage.GetSM().NightMode;
    }

    void FixedUpdate()
    {
        _ray.origin = _mainCameraTransform
            .transform.position;

        _ray.direction = m_starLightSprite
            .transform.position - _ray.origin;

        // The sprite shows when the first collider hit on the way to it is the light's own; when
        // nothing is hit, its state is left unchanged.
        if (Physics.Raycast(_ray, out _hit))
        {
            bool showLight = _hit.collider == m_lightCollider;
            if (showLight != m_starLightSprite.enabled)
            {
                m_starLightSprite.enabled = showLight;
            }

            if (showLight)
            {
                transform.rotation = Quaternion.identity;
            }
        }
    }

    void OnEnable()
    {
        m_starLightSprite.enabled = true;
    }

    void OnDisable()
    {
        m_starLightSprite.enabled = false;
    }
}
