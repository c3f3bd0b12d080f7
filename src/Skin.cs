/*
 * Gives a character skin its attachment points for hands, bag and pocket, which are set in the
 * Inspector, and caches its Animator and RootMovementController on first access. It finds the
 * skeleton's root bone by a name that depends on the owning SkinController's skin type. It hides
 * or shows the skin by switching animator culling and toggling its child objects.
 */
using System.Linq;
using UnityEngine;

public class Skin : MonoBehaviour
{
    #region Public properties
    public Transform LeftHandTransform
    {
        get
        {
            return m_LeftHandTransform;
        }
    }

    public Transform RightHandTransform
    {
        get
        {
            return m_RightHandTransform;
        }
    }

    public Transform BagTransform
    {
        get
        {
            return m_BagTransform;
        }
    }

    public Transform PocketTransform
    {
        get
        {
            return m_PocketTransform;
        }
    }

    public Animator Animator
    {
        get
        {
            // The lookup searches this object and its children. The result is cached after the
            // first hit, but it runs again on each access while nothing is found.
            if (m_Animator == null)
            {
                m_Animator = GetComponentInChildren<Animator>();
            }

            return m_Animator;
        }
    }

    public RootMovementController RootMovementController
    {
        get
        {
            if (m_RootMovementController == null)
            {
                m_RootMovementController = GetComponent<RootMovementController>();
            }
            return m_RootMovementController;
        }
    }
    #endregion

    #region Public methods
    public Transform GetRootBone(GameObject target = null)
    {
        if (target == null)
        {
            target = this.gameObject;
        }

        // Player skins use the bone named "Bip01" and every other type uses "Eden". The target or
        // one of its parents, active or not, must carry a SkinController, because the first result
        // is indexed directly.
        string bonesName = (target.GetComponentsInParent<SkinController>(true)[0].SkinType == SkinManager.SkinType.Player) ? "Bip01" : "Eden";
        // This searches every descendant transform, inactive ones included, and returns null when
        // no transform has that name.
        var root = target.GetComponentsInChildren<Transform>(true).FirstOrDefault(arg => arg.name == bonesName);
        return root;
    }

    public void ShowHideSkin(bool shouldShown)
    {
        // When hidden, the animator stops updating entirely. When shown, it keeps animating even
        // off-screen.
        Animator.cullingMode = (shouldShown) ? AnimatorCullingMode.AlwaysAnimate : AnimatorCullingMode.CullCompletely;

        // Only direct children are toggled, so the skin's own object stays active and this
        // component keeps running.
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(shouldShown);
        }
    }
    #endregion

    #region Protected members
    [SerializeField]
    protected Transform m_LeftHandTransform;

    [SerializeField]
    protected Transform m_RightHandTransform;

    [SerializeField]
    protected Transform m_BagTransform;

    [SerializeField]
    protected Transform m_PocketTransform;

    protected Animator m_Animator;
    protected RootMovementController m_RootMovementController;
    #endregion
}
