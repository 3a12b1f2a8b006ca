/*
 * Subclass of WorldBounds that adds nothing, giving the camera limits a distinct type.
 */
using CatCafe.Behaviours;
using UnityEngine;

namespace CatCafe.CameraControl
{
    public class CameraBounds : WorldBounds
    {
    }
}
