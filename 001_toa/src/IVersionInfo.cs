using System.IO;

/// <summary>
/// One versioned block of the save file (UserSavedInfo): it reads and writes its own fields, in
/// order, and resets them when the file holds no such block.
/// </summary>
public interface IVersionInfo
{
    void Read(BinaryReader aReader);

    void Save(BinaryWriter aWriter);

    void SetDefault();
}
