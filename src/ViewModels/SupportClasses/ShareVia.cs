/*
 * Names four share targets, valued 0 to 3 in order.
 */
namespace FileDirect.ViewModels.SupportClasses {
    public enum ShareVia {
        FACEBOOK,
        TWITTER,
        GOOGLE_PLUS,
        LINKEDIN,
    }
}
