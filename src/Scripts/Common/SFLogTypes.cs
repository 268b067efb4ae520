/*
 * Names four log levels, ordered from VERBOSE up to ERROR.
 */
namespace Assets.Common.Source
{
    public enum SFLogTypes
    {
        VERBOSE,
        INFO,
        WARNING,
        ERROR
    }
}
