/*
 * Each frame writes "units" directly followed by UnitNavigation.number_of_navigators into the
 * Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class DEBUG_UnitCountText : MonoBehaviour
{
  Text t;
  void Start()
  {
    t = GetComponent<Text>();
  }
  void Update()
  {
    t.text = "units" + UnitNavigation.number_of_navigators;
  }
}
