/*
 * Fills the slider's container with image children named after the database IDs, repeating the
 * whole ID list until the strip covers the slider's width, then centres it through the base class.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EndlessImageSlider : EndlessSlider
{
    public void Start()
    {
        // Step per child is sprite width plus spacing: a 240-wide sprite with spacing 10 gives
        // 250.
        _objectSize = prefabGameObject.GetComponent<Image>().sprite.rect.width + layoutGroup.spacing;

        float totalSize = 0;
        Canvas.ForceUpdateCanvases();
        while (totalSize - layoutGroup.spacing < sliderRectTransform.rect.width && GetDatabaseStrings().Length > 0)
        {
            foreach (string sprite in GetDatabaseStrings())
            {
                GameObject newChildObject = (GameObject)Instantiate(prefabGameObject);
                newChildObject.name = sprite;
                newChildObject.SetActive(true);
                newChildObject.transform.SetParent(slideContainerRectTransform, false);
                newChildObject.GetComponent<Image>().sprite = GetSpriteForID(sprite);
                totalSize += _objectSize;
            }
        }
        SetInitialPosition(totalSize - layoutGroup.spacing);
    }
}
