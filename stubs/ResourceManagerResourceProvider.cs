// Stand-in for the product's resource provider (the maker's framework): answers each string from a ResourceManager.
using System.Resources;

namespace Enterprise.Common.Localizing
{
    public sealed class ResourceManagerResourceProvider : IResourceProvider
    {
        private readonly ResourceManager _resourceManager;

        public ResourceManagerResourceProvider(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
        }

        public string GetString(string name) => _resourceManager.GetString(name);
    }
}
