namespace Pellabex.Parzival.Assets
{
    /// <summary>
    /// What AssetManager does with a bundle once it has loaded: nothing more (Default), keep it in
    /// the bundle registry (Cache), and also load all of its assets into the object cache at once
    /// or asynchronously.
    /// </summary>
    public enum PostLoadAssetBundleActionType
    {
        Default,
        Cache,
        CacheAndLoadAll,
        CacheAndLoadAllAsync
    }
}
