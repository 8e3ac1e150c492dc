/*
 * Two predicates on a file definition's BlockingStrategy; FileExtensions.IsBlocked uses the
 * Configurable check to choose between the plain and the configurable blocking rules.
 */
namespace jalridex.mdss.core.infrastructure
{
    public static class FileDefinitionsDToExtensions
    {
        public static bool IsStrictFileBlockingStrategyEnabled(this FileDefinitionDto fileDefinitionDto)
        {
            return fileDefinitionDto.BlockingStrategy == FileBlockingStrategy.Strict;   
        }

        public static bool IsConfigurableFileBlockingStrategyEnabled(this FileDefinitionDto fileDefinitionDto)
        {
            return fileDefinitionDto.BlockingStrategy == FileBlockingStrategy.Configurable;
        }
    }
}
