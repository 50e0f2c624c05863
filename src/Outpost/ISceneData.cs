namespace Pellabex.Outpost
{
    /// <summary>
    /// Data handed to the scene being loaded through OutpostApp.SwitchScene.
    /// </summary>
    public interface ISceneData
    {
    }
}
