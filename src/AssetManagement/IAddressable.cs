/*
 * Something that knows the address it is loaded under, and the built-in groups an asset can be held
 * by in GroupedAssetManager.
 */
namespace Galnefen.AssetManagement
{
    public interface IAddressable
    {
        string address { get; set; }
    }

    public enum AssetGroup
    {
        Menu,
        Level
    }
}
