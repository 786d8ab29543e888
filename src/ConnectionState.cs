/*
 * These are the two scenarios Installer picks between. A disk that reports no size always maps to
 * NonFullCapacityNoBackup.
 */
namespace App.Media;

public enum ConnectionState
{
    FullCapacity,
    NonFullCapacityNoBackup
}
