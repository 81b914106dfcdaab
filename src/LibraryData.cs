/*
 * Holds the category and unit specifications from which LibraryPanel builds its lists.
 */
using UnityEngine;

public class LibraryData : MonoBehaviour
{
    public LibraryPanel.LibraryCategorySpecification[] categories;
}
