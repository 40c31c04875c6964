using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json;

namespace Bridatec.Utils;

public class Encrypter<T>: IEncrypter<T>
{
    private readonly RSAParameters _PrivKey;
    private readonly RSAParameters _PubKey;
    private readonly IWebHostEnvironment _webHostEnvironment;
    public Encrypter(IWebHostEnvironment webHostEnvironment)
    {
        _webHostEnvironment = webHostEnvironment;
        // The key pair is read from the Keys folder of the content root, so it does not ship
        // inside the binary.
        var keysFolder = Path.Combine(_webHostEnvironment.ContentRootPath, "Keys");
        var resourceName = Directory.GetFiles(keysFolder)
            .Single(str => str.EndsWith(".priv.key"));


        using (System.IO.Stream stream = File.OpenRead(resourceName))
        using (StreamReader reader = new StreamReader(stream))
        {
            _PrivKey = JsonConvert.DeserializeObject<RSAParameters>(reader.ReadToEnd());
        }

        resourceName = Directory.GetFiles(keysFolder)
            .Single(str => str.EndsWith(".pub.key"));


        using (System.IO.Stream stream = File.OpenRead(resourceName))
        using (StreamReader reader = new StreamReader(stream))
        {
            _PubKey = JsonConvert.DeserializeObject<RSAParameters>(reader.ReadToEnd());
        }
    }

	public T Decrypt(string cypherText)
	{
		using RSACryptoServiceProvider csp = new RSACryptoServiceProvider();
		csp.ImportParameters(_PrivKey);

		byte[] bytesCypherText = Convert.FromBase64String(cypherText);
		
		var bytesPlainTextData = csp.Decrypt(bytesCypherText, false);
		var plainTextData = System.Text.Encoding.UTF8.GetString(bytesPlainTextData);

		return System.Text.Json.JsonSerializer.Deserialize<T>(plainTextData);
	}

	public string PubEncrypt(T model)
	{
		using RSACryptoServiceProvider csp = new RSACryptoServiceProvider();
		csp.ImportParameters(_PubKey);

		var modelJson = System.Text.Json.JsonSerializer.Serialize(model);
		var bytesPlainTextData = System.Text.Encoding.UTF8.GetBytes(modelJson);
		var bytesCypherText = csp.Encrypt(bytesPlainTextData, false);

		var cypherText = Convert.ToBase64String(bytesCypherText);
		return cypherText;
	}
}
