/*
 * Two correction modes; the int Mode setting defaults to 0, AutomatedNormalization.
 */
namespace BackgroundCorrection
{
  public enum BackgroundCorrectionMode
  {
    AutomatedNormalization = 0,
    GainedWhitebalance = 1
  }
}
