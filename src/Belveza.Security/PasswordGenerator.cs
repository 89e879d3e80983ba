/*
 * Builds each password by drawing the requested number of characters independently and uniformly
 * from a fixed alphabet with the cryptographic random generator; StrongPassword only records the
 * length.
 */
using System.Security.Cryptography;

namespace Belveza.Security
{
    /// <summary>Generates random passwords from upper- and lower-case letters, digits and symbols.</summary>
    public class PasswordGenerator
    {
        /// <summary>
        /// Leaves out I, O, l, 0 and 1.
        /// </summary>
        private const string Chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789!$%&*+-_?";
        private readonly int m_length;

        private PasswordGenerator(int length)
        {
            m_length = length;
        }

        public static PasswordGenerator StrongPassword(int length)
        {
            return new PasswordGenerator(length);
        }

        public string Generate()
        {
            return RandomNumberGenerator.GetString(Chars, m_length);
        }
    }
}
