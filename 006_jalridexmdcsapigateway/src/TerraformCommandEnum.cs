/*
 * Lists Terraform commands with explicit numeric values, so stored numbers keep their meaning if
 * members are reordered.
 */
namespace jalridex.mdcs.api.gateway;

public enum TerraformCommandEnum
{
  Apply = 0,
  Destroy = 1,
  Plan = 2,
  Init = 100,
  Validate = 101,
}
