/*
 * Pairs a copied file record with a value of type T held in Content.
 */
namespace Dental.Utils.Core.IO;

public class LTSContent<T> : LTSFile {
    public T Content;
    public LTSContent(LTSFile from, T content) : base(from) {
        Content = content;
    }
}
