// The combat skill files import this namespace; the skill models themselves (SkillConfig,
// SkillEffect, SkillVisual) live in the global namespace.
namespace Models
{
}
