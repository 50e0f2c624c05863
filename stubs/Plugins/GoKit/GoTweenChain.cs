// Stand-in for GoKit's GoTweenChain: tweens run one after another, in the order they are appended.
public class GoTweenChain : AbstractGoTweenCollection
{
    public GoTweenChain append(AbstractGoTween tween)
    {
        add(duration, tween);
        return this;
    }
}
