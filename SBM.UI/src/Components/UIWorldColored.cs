/*
 * When enabled, tints this UI element with the current level's world colour. It prefers a
 * UIColorTarget's immediate setter and otherwise sets the Graphic's colour directly.
 */
using UnityEngine;
using UnityEngine.UI;
using SBM.Shared.Level;
using SBM.UI.Utilities.Color;
	
namespace SBM.UI.Components
{
[RequireComponent(typeof(Graphic))]
public class UIWorldColored : MonoBehaviour
{
    private void OnEnable()
    {
        var lvl = LevelSystem.CurrentLevel;

        //this ui element doesn't need to be colorized in this case
        if (lvl == null)
            return;

        var worldColor = lvl.World.Color;
        var target = GetComponent<UIColorTarget>();

        if (target != null)
        {
            target.SetColorImmediate(worldColor);
        }
        else
        {
            var graphic = GetComponent<Graphic>();
            if (graphic != null)
            {
                graphic.color = worldColor;
            }
        }
    }
}
}
