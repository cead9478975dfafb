/*
 * Empty singleton component for zone merging.
 */
namespace ETModel;

public class ZoneMergeComponent : SingleComponent<ZoneMergeComponent>
{
}
