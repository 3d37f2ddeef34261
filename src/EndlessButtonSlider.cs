/*
 * Fills the slider with buttons made from the database strings, repeating the whole list until the
 * buttons' total width covers the slider, then sets the starting position from that width.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndlessButtonSlider : EndlessSlider
{
    protected override float GetPureObjectWidth()
    {
        return prefabGameObject.GetComponent<LayoutElement>().preferredWidth;
    }

    new public void Start()
    {
        layoutGroup.spacing = GetSpacing();
        // Each step is one button's preferred width plus the layout spacing, for example 100 + 10
        // = 110.
        _objectSize = GetPureObjectWidth() + layoutGroup.spacing;

        float currentWidthSum = 0f;
        // Layout is refreshed first so the slider's rect width is current.
        Canvas.ForceUpdateCanvases();
        // Whole passes over the database strings are added until their width covers the slider; an
        // empty list adds none.
        while (currentWidthSum - layoutGroup.spacing < sliderRectTransform.rect.width && GetDatabaseStrings().Length > 0)
        {
            string[] stringsToUse = GetDatabaseStrings();
            foreach (string buttonString in stringsToUse)
            {
                GameObject gO = GameObject.Instantiate(prefabGameObject);
                gO.name = buttonString;
                gO.SetActive(true);
                gO.transform.SetParent(slideContainerRectTransform, false);
                gO.GetComponent<EndlessButtonElement>().image.sprite = GetSpriteForID(buttonString);
                gO.GetComponent<EndlessButtonElement>().text.text = GetStringForID(buttonString).ToUpper();
                currentWidthSum += _objectSize;
            }
        }
        // The last spacing is dropped: three 110-wide steps give 320.
        SetInitialPosition(currentWidthSum - layoutGroup.spacing);
    }
}
