/// <summary>
/// Declares the hit ratings, difficulty levels and note kinds used across gameplay.
/// </summary>
public enum Rating
{
    Perfect,
    Good,
    Bad,
    Miss,
    Wrong
}

public enum Difficulty
{
    easy,
    normal,
    hard
}

public enum EnemyType
{
    Default, // Обычная нота
    Fast,    // Быстрая
    Slow     // Медленная
}
