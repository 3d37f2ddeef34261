/*
 * Tracks registered UIAnimations; each removes itself on reaching its end, so an empty list
 * reports that all have finished.
 */
using System.Collections.Generic;
public class UIAnimationGroup {

    private List<UIAnimation> animations;

    public UIAnimationGroup() {
        animations = new List<UIAnimation>();
    }

    public void Add(UIAnimation animation) {
        animations.Add(animation);
    }

    public void Remove(UIAnimation animation) {
        animations.Remove(animation);
    }

    public bool AnimationsAreFinished() {
        return (animations.Count == 0);
    }
	
}
