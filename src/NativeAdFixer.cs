/*
 * Component without members, run in edit mode, that both native ad views require.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NativeAdFixer : MonoBehaviour
{
   
}
