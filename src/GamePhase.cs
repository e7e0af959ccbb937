/// <summary>
/// Top-level application phases that decide what input and UI are active.
/// </summary>
public enum GamePhase
{
    MainMenu,   // В меню
    Gameplay,   // Активная игра
    Dialogue,   // Диалоговая новелла
    Pause,      // Пауза в игре
    LevelEnd    // Результаты после уровня
}
