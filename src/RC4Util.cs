/*
 * Encrypt and Decrypt run the same keyed XOR transform in place, so applying it twice with one key
 * restores the bytes. Calculate builds a 256-entry permutation from the key, and each output byte
 * is the input byte XORed with an entry picked from that permutation as it is stirred.
 */
using System;
using System.Collections.Generic;
public static class RC4Util {
    public const string RC4_KEY = "RC4_KEY_PLACEHOLDER";

    public static void Encrypt(string key, ref byte[] input, long len) {
        Do(key, ref input, len);
    }
    public static void Encrypt(ref byte[] input, long len) {
        Encrypt(RC4_KEY, ref input, len);
    }
    public static void Encrypt(string key, ref byte[] input) {
        Do(key, ref input, -1);
    }
    public static void Encrypt(ref byte[] input) {
        Encrypt (RC4_KEY, ref input);
    }

    public static void Decrypt(string key, ref byte[] input, long len) {
        Do(key, ref input, len);
    }
    public static void Decrypt(ref byte[] input, long len) {
        Decrypt (RC4_KEY, ref input, len);
    }
    public static void Decrypt(string key, ref byte[] input) {
        Do(key, ref input, -1);
    }
    public static void Decrypt(ref byte[] input) {
        Decrypt (RC4_KEY, ref input);
    }

    private static void Do(string key, ref byte[] input, long len) {
        // A zero, negative or too-large length means the whole array, e.g. length 10 with len 4
        // transforms bytes 0 to 3 and leaves 4 to 9 unchanged.
        if (len <= 0 || input.Length < len)
            len = input.Length;
        byte[] input2 = new byte[len];
        Array.Copy(input, 0, input2, 0, len);
        input2 = Calculate(key, input2);
        // Writes the result back into the caller's array, so the ref array is changed in place
        // rather than replaced.
        Array.Copy(input2, 0, input, 0, len);
    }

    private static byte[] Calculate(string key, byte[] input) {
        byte[] output = new byte[input.Length];
        int x, y, z;                                       

        List<int> s = new List<int>();

        for (int i = 0; i < 256; i++) {
            s.Add(i);
        }

        y = 0;
        for (x = 0; x < 256; x++) {
            // The key must be non-empty, since the index uses modulo by key length.
            y = (key[x % key.Length] + s[x] + y) % 256;
            //Swap    s[x]  and   s[y]  
            z = s[x];
            s[x] = s[y];
            s[y] = z;
        }

        for (int i = 0; i < input.Length; i++) {
            x = i % 256;
            // y continues from the key-scheduling loop instead of restarting at zero, so changing
            // this alters every output byte.
            y = (s[x] + y) % 256;
            z = s[x];
            s[x] = s[y];
            s[y] = z;

            output[i] = (byte)(input[i] ^ s[(s[x] + s[y]) % 256]);
        }

        return output;
    }
}
