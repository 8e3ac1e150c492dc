/*
 * Enrollment state; zero, the default, means NotEnrolled.
 */
namespace jalridex.mdss.core.infrastructure;

public enum EnrollStatusDto
{ 
    NotEnrolled, Enrolled 
}
