/*
 * A goal card type that adds nothing to GoalCardBase; all of its behaviour comes from the base
 * class.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.UIButton;
using CatCafe.UIControllers;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Goal
{
	public class GoalCardAssign : GoalCardBase
	{
	}
}
