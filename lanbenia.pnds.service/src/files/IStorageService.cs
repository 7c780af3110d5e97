/*
 * Loads and saves whole files at a path as byte arrays.
 */
using lanbenia.pnds.model.files;
using lanbenia.pnds.service.files.objects;

namespace lanbenia.pnds.service.files;

public interface IStorageService
{
    byte[] LoadFile(string path);
    void SaveFile(string path, byte[] fileContent);
}
