/*
 * Pairs a token of one type with a value of another; both properties are settable, and the
 * parameterless constructor leaves them at their type defaults.
 */
namespace CaltaVex.Models
{
    public class TokenValuePair<TToken, TValue>
    {
        public TokenValuePair() { }

        public TokenValuePair(TToken token, TValue value)
        {
            Token = token;
            Value = value;
        }

        public TToken Token { get; set; }
        public TValue Value { get; set; }
    }
}
