/*
 * Immutable record carrying two boolean flags, translationSuccess and translateToUser.
 */
namespace Mimerex.WebApp.Models.KnowledgeBase;

public record KnowledgeTranslationCheckInfo(bool translationSuccess, bool translateToUser);
