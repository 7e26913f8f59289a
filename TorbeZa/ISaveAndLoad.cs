/// <summary>
/// Platform contract for storing and reading text files by name.
/// </summary>
public interface ISaveAndLoad
{
	void SaveText (string filename, string text);
	string LoadText (string filename);
}
