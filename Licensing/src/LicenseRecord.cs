/*
 * Adds no members; everything a license record holds comes from ResponseBase.
 */
namespace Licensing {
public class LicenseRecord : ResponseBase
{
}}
