/*
 * Spawns note enemies at a spawn point picked at random from a difficulty-limited prefix of
 * Spawners, avoiding the previous point where it can. GameManager calls SpawnNextAhead for each
 * player note. The new KeyEnemy is initialized to travel from its spawner to centerPos and is
 * registered with InputManager.
 */
using System.Linq;
using UnityEngine;

public class EnemySpawnManager : MonoBehaviour
{
    public Vector2 centerPos;
    public GameObject EnemyPrefab;
    public Transform[] Spawners;
    int previousIndex;
    GameManager _gameManager;
    /// <summary>
    /// Number of leading Spawners in use, which Start overrides per difficulty. Spawners must hold
    /// at least this many entries or RemoveRange throws.
    /// </summary>
    int maxSpawnerIndex = 3;

    void Awake()
    {
        _gameManager = GetComponent<GameManager>();
    }

    void Start()
    {
        switch (_gameManager.difficulty)
        {
            case Difficulty.easy:
                maxSpawnerIndex = 1;
                break;
            case Difficulty.normal:
                maxSpawnerIndex = 4;
                break;
            case Difficulty.hard:
                maxSpawnerIndex = 8;
                break;
        }
    }

    public void SpawnNextAhead(AudioSource audio, float travelTime, float targetBeatTime, char c)
    {
        // previousIndex starts at 0, so the first spawn also avoids spawner 0 when more than two
        // spawners are in use.
        int selected = PeekRandomIndex(previousIndex);
        GameObject spawned = Instantiate(EnemyPrefab, Spawners[selected]);
        KeyEnemy keyEnemy = spawned.GetComponent<KeyEnemy>();
        keyEnemy.NoteId = System.DateTime.Now.Ticks + Random.Range(0, 1000);
        keyEnemy.Init(audio,
        Spawners[selected].transform.position, centerPos, travelTime, targetBeatTime, c);
        previousIndex = selected;
        
        if (InputManager.Instance != null)
        {
            InputManager.Instance.RegisterSpawnedNote(keyEnemy);
        }
    }
    public int PeekRandomIndex(int prev)
    {
        var list = Spawners.ToList();
        // Example: normal keeps Spawners[0..3] and hard keeps the first 8.
        list.RemoveRange(maxSpawnerIndex, list.Count - maxSpawnerIndex); // ограничим индекс спавнеров на максимальный из стейта (easy - 1, normal - 4, hard - 8)


        if (list.Count > 2) // пропустим даже не заполненные коробки
        {
            // With prev 2 on normal, Spawners[2] is dropped and the pick is made among the other
            // three. With one or two spawners in use, a repeat is allowed.
            list.Remove(list[prev]);
        }
        int rnd = Random.Range(0, list.Count); //считаем рандом из заполненных еще наших коробок
        // rnd indexes the shortened list, so the spawner's own index is returned.
        return System.Array.IndexOf(Spawners, list[rnd]);
    }
}
