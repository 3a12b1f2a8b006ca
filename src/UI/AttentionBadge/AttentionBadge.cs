/*
 * Empty MonoBehaviour base that HelpshiftAttentionBadge and other badge components derive from.
 */
using UnityEngine;
using Zenject;

namespace CatCafe.UI.AttentionBadge
{
    public class AttentionBadge : MonoBehaviour
    {
    }
}
