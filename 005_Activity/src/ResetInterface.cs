// Interface to determine if Reset should be run
// on the component
public interface ResetInterface
{
    void Reset();
}
