// Stand-in for GoKit's GoTweenFlow: tweens placed on a timeline, each starting at the time it is inserted at.
public class GoTweenFlow : AbstractGoTweenCollection
{
    public GoTweenFlow insert(float startTime, AbstractGoTween tween)
    {
        add(startTime, tween);
        return this;
    }
}
