/*
 * Declares an enumeration with no named members.
 */
namespace FileDirect.ViewModels.SupportClasses {
    public enum ParameterType {
    }
}
