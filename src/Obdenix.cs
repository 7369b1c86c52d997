/*
 * Holds read-only name, age and link values that the constructor fills with fixed text and
 * numbers.
 */
using UnityEngine;

public class Obdenix
{
    public string Name { get; private set; }
    public int Age { get; private set; }
    public string Url { get; private set; }
    public Obdenix()
    {
        Name = "Sample Author";
        Age = 34;
        Url = "http://www.sample-author.example";
    }
}
