/*
 * Empty MonoBehaviour with no fields or behaviour of its own.
 */
using CatCafe.Animators;
using UnityEngine;

namespace CatCafe.CustomerViewer
{
    public class ViewableCustomer : MonoBehaviour
    {
    }
}
