using UnityEngine;
using UnityEngine.UI;

namespace General.Extensions
{
    // *********************************************************************************
    //  * Description      : Extension methods for UI operations
    // *********************************************************************************
    public static class UnityUIExtensions
    {
        // *********************************************************
        //  * Method Name	    : GetAlpha
        //  * Description	    : Returns Image UI's alpha value.     
        //  * Inputs	        : Image
        //  * Output	        : float
        // *********************************************************
        public static float GetAlpha(this Graphic image)
        {
            // Reads only the color's alpha. Fades through CanvasGroup or CrossFadeAlpha do not
            // show here. Unlike SetAlpha, this throws on null.
            return image.color.a;
        }
        
        // *********************************************************
        //  * Method Name	    : SetAlpha
        //  * Description	    : Sets Image UI's alpha value.     
        //  * Inputs	        : float
        //  * Output	        : void
        // *********************************************************
        public static void SetAlpha(this Graphic image, float alpha)
        {
            // Returns quietly for a null or destroyed Graphic.
            if (image == null)
            {
                return;
            }
            
            // color is a struct, so the edited copy must be assigned back for the change to apply.
            Color color = image.color;
            color. a = alpha;
            image.color = color;
        }

        public static void SetSprites(this Button btn, Sprite target, SpriteState sprites)
        {
            // Needs an Image on the button's own object, or this throws NullReferenceException.
            // spriteState is used only under the SpriteSwap transition.
            btn.gameObject.GetComponent<Image>().sprite = target;
            btn.spriteState = sprites;
        }
    }
}
