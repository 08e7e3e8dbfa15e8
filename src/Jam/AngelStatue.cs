/*
 * Empty component that marks an object as an angel statue.
 */
using UnityEngine;

namespace Jam
{
    public sealed class AngelStatue : MonoBehaviour
    {
    }
}
