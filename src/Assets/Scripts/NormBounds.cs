// The range (min, max) a joint's value is normalized over
public class NormBounds
{
    /// <summary>
    /// Stored as given; nothing here requires min to be below max.
    /// </summary>
    public float min;
    public float max;

    // Makes the range from its lower and upper bound
    public NormBounds(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
