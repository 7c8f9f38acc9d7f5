/// <summary>
/// Serializable holder for one integer, record_points; the empty constructor leaves it at zero.
/// </summary>
[System.Serializable]
public class PlayerData {
	public int record_points;

    public PlayerData() {}
}
