/// <summary>
/// Members an enemy exposes so other code can hit or reset it.
/// </summary>
public interface IEnnemy
{
    void EnnemyHit();

    void Reset();
}
