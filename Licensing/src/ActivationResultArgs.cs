/*
 * Wraps a license response as the activation input, stored in one field behind a plain get/set
 * property.
 */
namespace Licensing {
  public class ActivationResultArgs:ResponseBase {
    private LicenseResponse activationInput;
    public ActivationResultArgs() {
    }
    public LicenseResponse ActivationInput {
      get {
        return activationInput;
      }
      set {
        activationInput=value;
      }
    }
  }
}
